/*
 * Maps readable names to single characters by converting fixed code points with Convert.ToChar,
 * recomputed on every read rather than stored. Every code point here is below 0x10000, so each
 * fits one UTF-16 char; a value above 0xFFFF would make Convert.ToChar throw OverflowException.
 * Several names share a code point and return equal strings, so editing one of them leaves its
 * twins unchanged. Hex letter case has no effect: 0xE5CC and 0xe5cc are the same number.
 */
using System;

namespace FSMobileApp.ViewModels.Base
{
    public static class MaterialIcon
    {
        public static string Menu => Convert.ToChar(0xe5d2).ToString();
        /// <summary>
        /// Close and TextClear both use 0xe5cd and return equal strings; change them separately if
        /// they must differ.
        /// </summary>
        public static string Close => Convert.ToChar(0xe5cd).ToString();
        public static string Sync => Convert.ToChar(0xe627).ToString();
        public static string Direction => Convert.ToChar(0xe52e).ToString();
        public static string Star => Convert.ToChar(0xe838).ToString();
        public static string ArrowDropDown => Convert.ToChar(0xe5c5).ToString();
        public static string ArrowDropUp => Convert.ToChar(0xe5c7).ToString();
        public static string TextClear => Convert.ToChar(0xe5cd).ToString();
        public static string ArrowDropDownExpand => Convert.ToChar(0xe5cf).ToString();
        public static string ArrowDropDownCircle => Convert.ToChar(0xe5c6).ToString();
        /// <summary>
        /// ArrowRight and ChevronArrowRight differ only in hex letter case, so both return the same
        /// character.
        /// </summary>
        public static string ArrowRight => Convert.ToChar(0xe5cc).ToString();

        public static string ArrowLeft => Convert.ToChar(0xe314).ToString();

        public static string ArrowForward => Convert.ToChar(0xe5c8).ToString();
        public static string Add => Convert.ToChar(0xe145).ToString();
        public static string ChevronArrowRight => Convert.ToChar(0xE5CC).ToString();
        /// <summary>
        /// Dots, Option and MoreVert all use 0xE5D4, so the three return equal strings.
        /// </summary>
        public static string Dots => Convert.ToChar(0xE5D4).ToString();
        public static string Delete => Convert.ToChar(0xE872).ToString();
        public static string CreditCard => Convert.ToChar(0xE870).ToString();
        public static string Cheque => Convert.ToChar(0xE53E).ToString();
        public static string Cash => Convert.ToChar(0xE263).ToString();
        public static string Other => Convert.ToChar(0xE53F).ToString();
        public static string Option => Convert.ToChar(0xe5d4).ToString();
        public static string UndoBack => Convert.ToChar(0xe166).ToString();
        /// <summary>
        /// OpenFile and Document share 0xE873 and return the same character.
        /// </summary>
        public static string OpenFile => Convert.ToChar(0xE873).ToString();

        public static string FilterIcon => Convert.ToChar(0xE152).ToString();
        public static string SearchIcon => Convert.ToChar(0xE8B6).ToString();
        public static string ImagePlaceholder => Convert.ToChar(0xE3F4).ToString();

        public static string Back => Convert.ToChar(0xE5C4).ToString();
        public static string Visibility => Convert.ToChar(0xE8F4).ToString();
        public static string VisibilityOff => Convert.ToChar(0xe8f5).ToString();
        public static string Edit => Convert.ToChar(0xe150).ToString();
        public static string Home => Convert.ToChar(0xe88a).ToString();
        public static string Inventory => Convert.ToChar(0xe862).ToString();
        public static string Settings => Convert.ToChar(0xe8b8).ToString();
        public static string Logout => Convert.ToChar(0xe879).ToString();
        public static string Check => Convert.ToChar(0xE5CA).ToString();
        public static string Refresh => Convert.ToChar(0xe5d5).ToString();
        public static string MoreVert => Convert.ToChar(0xE5D4).ToString();
        public static string Payment => Convert.ToChar(0xE8A1).ToString();
        public static string Email => Convert.ToChar(0xe0be).ToString();
        public static string Complete => Convert.ToChar(0xE86C).ToString();
        public static string list => Convert.ToChar(0xE896).ToString();
        public static string Grid => Convert.ToChar(0xE5c3).ToString();

        public static string Note => Convert.ToChar(0xE24D).ToString();
        public static string Expand => Convert.ToChar(0xE316).ToString();
        public static string Collapse => Convert.ToChar(0xE313).ToString();
        /// <summary>
        /// Equipment and Build share 0xE869, so a change to one must be repeated in the other to
        /// keep them alike.
        /// </summary>
        public static string Equipment => Convert.ToChar(0xE869).ToString();
        public static string Images => Convert.ToChar(0xE412).ToString();
        public static string ListNavigation => Convert.ToChar(0xE315).ToString();
        public static string Call => Convert.ToChar(0xE0B0).ToString();
        public static string Mail => Convert.ToChar(0xE0E1).ToString();

        /// <summary>
        /// InsertPhoto and Camera share 0xE251 and return the same character.
        /// </summary>
        public static string InsertPhoto => Convert.ToChar(0xE251).ToString();
        public static string DeleteOutline => Convert.ToChar(0xE92E).ToString();
        /// <summary>
        /// The literal "c" is appended to the converted character, so this is the only property
        /// here whose string is two characters long; code that assumes one character per icon will
        /// see both.
        /// </summary>
        public static string Gallery => Convert.ToChar(0xEF6D).ToString() + "c";
        public static string Camera => Convert.ToChar(0xE251).ToString();
        public static string AddAPhoto => Convert.ToChar(0xE439).ToString();
        public static string ShoppingCart => Convert.ToChar(0xE8CC).ToString();
        public static string Minus => Convert.ToChar(0xE15b).ToString();
        public static string RadioChecked => Convert.ToChar(0xE837).ToString();
        public static string RadioUnChecked => Convert.ToChar(0xE836).ToString();
        public static string DatePicker => Convert.ToChar(0xE916).ToString();
        public static string History => Convert.ToChar(0xE889).ToString();
        public static string Duplicate => Convert.ToChar(0xE14D).ToString();
        public static string Link => Convert.ToChar(0xE157).ToString();
        public static string Document => Convert.ToChar(0xE873).ToString();
        public static string Build => Convert.ToChar(0xE869).ToString();
        public static string Present => Convert.ToChar(0xE0DF).ToString();
        public static string Estimate => Convert.ToChar(0xF22C).ToString();

    }
}
