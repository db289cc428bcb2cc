/*
 * Abstract base for a pack of tests run by a Tester. It keeps the tests by string key, an
 * Initialized flag, a LoadConfig switch and an optional config dictionary. Subclasses provide the
 * initialization coroutine, and Name defaults to the runtime type name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class TestsPackBase
{
    public Dictionary<string, TestBase> Tests = new Dictionary<string, TestBase>();
    public bool Initialized = false;
    protected Tester _tester;
    public bool LoadConfig = true;
    public Dictionary<string, object> SystemConfig;

    public TestsPackBase(Tester tester)
    {
        _tester = tester;
    }

    public virtual string Name
    {
        get { return GetType().Name; }
    }

    public abstract IEnumerator InitTestsRoutine();

}
