// Stand-in for the host's file name check (IxmelorUtils).
using System.Linq;

namespace IxmelorUtils
{
    /// <summary>
    /// Checks that a name can be used as a file name on every system the host runs on.
    /// </summary>
    public class IxmelorValidCharCheck
    {
        private const string ReservedCharacters = "\\/:*?\"<>|";

        /// <summary>
        /// Says which characters the last check refused.
        /// </summary>
        public string InvalidCharactersMsg { get; private set; }

        /// <summary>
        /// False when the name holds a reserved character (\ / : * ? " &lt; &gt; |), a control
        /// character or a character above U+007F.
        /// </summary>
        public bool CheckValidAndWideCharacters(string name)
        {
            string invalid = new string(name.Where(c => ReservedCharacters.IndexOf(c) >= 0 || char.IsControl(c) || c > '\u007F').Distinct().ToArray());
            InvalidCharactersMsg = invalid.Length == 0
                ? string.Empty
                : string.Format("The name holds characters that cannot be used in a file name: {0}", invalid);
            return invalid.Length == 0;
        }
    }
}
