namespace NetPalp
{
    // A command between NetPalp and its server, sent as JSON; content is itself JSON text or a plain string.
    public class Command
    {
        public string name;
        public string content;

        public Command(string name)
        {
            this.name = name;
        }
    }

    // One entry of the server's event log, a row of DlgEvent's grid.
    public class Event
    {
        public string time { get; set; }

        public string source { get; set; }

        public string description { get; set; }
    }
}
