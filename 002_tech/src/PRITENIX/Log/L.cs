namespace PRITENIX.Log;

/// <summary>Application log: one timestamped line per message on the console.</summary>
public static class L
{
    public static Task MAsync(string message)
    {
        xM(message);
        return Task.CompletedTask;
    }

    public static void xM(string message) => Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}");
}
