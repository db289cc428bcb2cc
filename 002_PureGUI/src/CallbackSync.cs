/*
 * Sync step returning an IEnumerator, so a caller can step through it, for example as a coroutine.
 */
using System.Collections;

public delegate IEnumerator CallbackSync(SyncData data, QueueStatus status);
