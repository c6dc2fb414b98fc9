namespace LibraryExample
{
    /// <summary>
    /// Calls the libraries with sample inputs and prints what they compute.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            RendezvousAndStringsExample.Run();
            AgentConfigurationExample.Run();
        }
    }
}
