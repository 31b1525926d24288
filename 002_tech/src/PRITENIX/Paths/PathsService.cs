namespace PRITENIX.Paths;

public interface IPathsService
{
    /// <summary>Local copies of the data files the hub lists.</summary>
    string getAppDataDirectory();
    /// <summary>Send queues (orders.json, inquiry.json).</summary>
    string getTASKSDirectory();
    /// <summary>Downloaded attachments (labels, images, invoices).</summary>
    string getFILESDirectory();
    string getTempDirectory();
}

/// <summary>The program's folders under one root; each exists once the service is built.</summary>
public class PathsService : IPathsService
{
    private readonly string _root;

    public PathsService(string root)
    {
        _root = root;
        foreach (var dir in new[] { getAppDataDirectory(), getTASKSDirectory(), getFILESDirectory(), getTempDirectory() })
            Directory.CreateDirectory(dir);
    }

    public string getAppDataDirectory() => Path.Combine(_root, "data");
    public string getTASKSDirectory() => Path.Combine(_root, "tasks");
    public string getFILESDirectory() => Path.Combine(_root, "files");
    public string getTempDirectory() => Path.Combine(_root, "temp");
}
