namespace itask
{
    /// <summary>
    /// Runs its task when global Global changes to a value that fits Op and Value.
    /// </summary>
    internal class Profile : Component
    {
        public string Global { get; set; }
        public bool Enabled { get; set; }
        public string Op { get; set; }
        public string Value { get; set; }
        public string TaskName { get; set; }
        public bool Running { get; set; }

        public bool perform()
        {
            Logger.Debug(typeof(Profile), "profile[" + this.name + "] perform task[" + TaskName + "]");
            return Tasks.performTask(TaskName);
        }
    }
}
