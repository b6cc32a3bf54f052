/*
 * Defines the operation names of the command vocabulary as string constants, each equal to its own
 * identifier, so comparisons against them are exact and case-sensitive. The blank lines group them
 * into object and window commands with reading, writing, loading and HTTP-style POST and GET, then
 * flow control with IF, labels, GOTO and WAIT, then media playback, then arithmetic, then BEEP,
 * and last input, navigation and file actions.
 */
namespace itask {
    class Ops {
        public const string EXIT = "EXIT";
        public const string CREATE = "CREATE";
        public const string SHOW = "SHOW";
        public const string HIDE = "HIDE";
        public const string OPEN = "OPEN";
        public const string CLOSE = "CLOSE";
        public const string LOCK = "LOCK";
        public const string DESTROY = "DESTROY";
        public const string WRITE = "WRITE";
        public const string READ = "READ";
        public const string LIST = "LIST";
        public const string LOAD = "LOAD";
        public const string RELOAD = "RELOAD";
        public const string SELECT = "SELECT";
        public const string POST = "POST";
        public const string GET = "GET";

        /// <summary>
        /// Flow-control operations; GOTO and GOTO_LABEL are separate values, so each must be
        /// handled on its own.
        /// </summary>
        public const string IF = "IF";
        public const string LABEL = "LABEL";
        public const string RETURN = "RETURN";
        public const string GOTO = "GOTO";
        public const string GOTO_LABEL = "GOTO_LABEL";
        public const string WAIT = "WAIT";

        public const string PLAY = "PLAY";
        public const string PAUSE = "PAUSE";
        public const string RESUME = "RESUME";
        public const string STOP = "STOP";

        /// <summary>
        /// Arithmetic operations; the division name is spelled exactly as given here and must be
        /// matched that way.
        /// </summary>
        public const string ADD = "ADD";
        public const string MINUS = "MINUS";
        public const string MULTIPLY = "MULTIPLY";
        public const string DEVIDE = "DEVIDE";
        public const string MOD = "MOD";

        public const string BEEP = "BEEP";

        public const string DOWN = "DOWN";
        public const string UP = "UP";
        public const string CLICK = "CLICK";
        public const string FORWARD = "FORWARD";
        public const string BACK = "BACK";
        public const string MOVE = "MOVE";
        public const string COPY = "COPY";
        public const string SAVE = "SAVE";
        public const string EXISTS = "EXISTS";
    }
}
