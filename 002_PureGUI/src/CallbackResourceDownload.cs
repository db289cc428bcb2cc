/// <summary>
/// Handler that receives the ResourceDownloadHandle of a resource download.
/// </summary>
public delegate void CallbackResourceDownload(ResourceDownloadHandle handle);
