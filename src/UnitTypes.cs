/*
 * String constants naming kinds of user interface controls, such as buttons, text boxes, menus and
 * progress bars. Each value spells its own name in upper case, so an ordinary case-sensitive
 * string comparison must use that same spelling.
 */
namespace itask
{
    class UnitTypes
    {
        public const string BUTTON = "BUTTON";

        public const string CHECKBOX = "CHECKBOX";

        public const string TEXTBOX = "TEXTBOX";

        public const string LABEL = "LABEL";

        public const string LINK_LABEL = "LINK_LABEL";

        public const string SELECT = "SELECT";

        public const string BROWSER = "BROWSER";

        public const string MENU = "MENU";

        public const string MENU_ITEM = "MENU_ITEM";

        public const string PANEL = "PANEL";

        public const string GROUP = "GROUP";

        public const string PICTURE = "PICTURE";

        public const string PROGRESS = "PROGRESS";

        public const string LIST = "LIST";

        public const string RADIO = "RADIO";
    }
}
