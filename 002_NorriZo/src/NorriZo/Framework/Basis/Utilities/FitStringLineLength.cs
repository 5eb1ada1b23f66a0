/*
 * Wraps text to a maximum line width by inserting line-feed characters. The raw text is stored as
 * given and is wrapped only when ContentString is read, using whatever CharsPerLine is set at that
 * moment. The two properties can therefore be set in any order. Text no longer than the width
 * comes back unchanged. The width defaults to 80 when not given.
 */
namespace NorriZo.Framework.Basis.Utilities
{
    public class FitStringLineLength
    {
        /// <summary>
        /// Holds the unwrapped text. The wrapped form is recomputed on every read and never stored.
        /// </summary>
        private string m_strContent;
        private int m_intCharsPerLine;

        public FitStringLineLength()
        {
            m_strContent = "";
            m_intCharsPerLine = 80;
        }

        public FitStringLineLength(string Contentstring)
        {
            m_strContent = Contentstring;
            m_intCharsPerLine = 80;
        }

        public FitStringLineLength(string Contentstring, int CharsPerLine)
        {
            m_strContent = Contentstring;
            m_intCharsPerLine = CharsPerLine;
        }

        public string ContentString
        {
            get
            {
                // The getter returns the wrapped text, not the value that was assigned.
                return fitString();
            }
            set
            {
                m_strContent = value;
            }
        }


        public int CharsPerLine
        {
            get
            {
                return m_intCharsPerLine;
            }
            set
            {
                m_intCharsPerLine = value;
            }
        }

        /// <summary>
        /// Internal function to split the string content into smaller substrings to equal/below the max. value of charactes per line.
        /// </summary>
        /// <returns>Formatted string content matching the max. line length.</returns>
        private string fitString()
        {
            string strOutput = "";
            // The content must not be null, since its Length is read here.
            if (m_intCharsPerLine < m_strContent.Length)
            {
                for (int i = 0; i <= m_strContent.Length; i += m_intCharsPerLine)
                {
                    if (m_strContent.Length - i > m_intCharsPerLine)
                    {
                        string strLine = m_strContent.Substring(i, m_intCharsPerLine);
                        int intIndex = i + m_intCharsPerLine;
                        // Each window of CharsPerLine characters breaks at its last space, or else
                        // its last hyphen, LF or CR. A break character at position 0 does not
                        // count.
                        if (strLine.LastIndexOf(" ") > 0)
                        {
                            intIndex -= intIndex - strLine.LastIndexOf(" ");
                        }
                        else if (strLine.LastIndexOf("-") > 0)
                        {
                            intIndex -= intIndex - strLine.LastIndexOf("-");
                        }
                        else if (strLine.LastIndexOf(char.ConvertFromUtf32(10)) > 0)
                        {
                            intIndex -= intIndex - strLine.LastIndexOf(char.ConvertFromUtf32(10));
                        }
                        else if (strLine.LastIndexOf(char.ConvertFromUtf32(13)) > 0)
                        {
                            intIndex -= intIndex - strLine.LastIndexOf(char.ConvertFromUtf32(13));
                        }
                        else
                        {
                            // With no usable break character, the window is cut hard at full width
                            // and an LF is appended.
                            strOutput += strLine + char.ConvertFromUtf32(10);
                            continue;
                        }
                        strLine = strLine.Insert(intIndex, char.ConvertFromUtf32(10));
                        // The break character is replaced: the LF goes in at its position, and the
                        // remove drops the break character together with the rest of the window.
                        strLine = strLine.Remove(intIndex + 1, m_intCharsPerLine - intIndex);
                        intIndex++;
                        // Together with the loop step this moves i just past the break character.
                        // Example: width 10 on "hello world again" gives "hello\nworld\nagain".
                        i += intIndex - m_intCharsPerLine;
                        strOutput += strLine;
                    }
                    else
                    {
                        // The remaining tail, which fits in one line, is appended without a
                        // trailing LF.
                        strOutput += m_strContent.Substring(i, m_strContent.Length - i);
                    }
                }
            }
            else
            {
                strOutput += m_strContent;
            }
            return strOutput;
        }
    }
}
