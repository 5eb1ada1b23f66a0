using System;

internal static class Program
{
    /// <summary>
    /// Starts the device server; its constructor runs it.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        new TcpServer();
    }
}
