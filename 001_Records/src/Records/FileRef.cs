/*
 * Converts between a file number text such as "82703-30/3235-51" and two integers. The
 * FormattedNumber setter parses the text into RegisterNr and StandortO, and the getter rebuilds
 * the text from them.
 */
using System;
using System.Windows.Forms;
using NorriZo.ZalsalorCenter;
using NorriZo.ZalsalorCenter.Data;
using Extensions;

namespace Records
{
    class FileRef
    {
        public FileRef()
        {

        }
        public int RegisterNr {get;set;}
        public int StandortO {get;set;}

        private string _sAkte { get; set; }

        public string FormattedLabel
        {
            get
            {
                // A StandortO of 0 or less is shown as 100.
                string s = Strings.ec(23871);
                s = string.Format(s,
                    StandortO <= 0 ? 100 : StandortO,
                    RegisterNr);
                return s;
            }
        }
        
        public string FormattedNumber
        {
            get 
            {
                string s = "-";
                try
                {
                    // For example, RegisterNr 130082703 gives 82703 from its low five digits and
                    // 30 from (130082703 / 1000000) % 100, so the century flag added by the setter
                    // drops out.
                    int iJahr = RegisterNr % 100000;
                    s = String.Format("{0:00000}", iJahr) + "-";
                    iJahr = (RegisterNr / 1000000) % 100;
                    s = s + String.Format("{0:00}", iJahr);
                    // For example, StandortO 323551 prints as 3235-51: the part above the last two
                    // digits, then the last two.
                    if (StandortO > 0)
                        s = s+ "/"+ String.Format("{0:00}", (StandortO / 100)) + "-" +
                            String.Format("{0:00}", (StandortO % 100));
                }
                catch { s = "-";  }
                return s;
            }
            set 
            {
                value = value.Trim();
                //          0123456789012
                // Format: 82703-30/3235-51
                if (value.Split(new char[] { '/' }).Length == 2)
                {
                    string sStd = value.Split(new char[] { '/' })[1];

                    // Dashes are removed before parsing, so "3235-51" becomes 323551. Non-numeric
                    // text sets StandortO to 0.
                    try { StandortO = Convert.ToInt32(sStd.Trim().Replace("-", "")); }
                    catch { StandortO = 0; }

                    value = value.Split(new char[] { '/' })[0];
                }
                else
                {
                    StandortO = 0;
                    
                }
                try 
                {
                    int iJahr = Convert.ToInt32(value.Split(new char[] { '-' })[1]);
                    // Years below 50 get 100 added, so "30" stores 130 million plus the register
                    // number, while "75" stores 75 million plus it. A missing or bad part sets
                    // RegisterNr to 0.
                    if (iJahr < 50)
                        iJahr = iJahr + 100;
                    RegisterNr = Convert.ToInt32(value.Split(new char[] { '-' })[0]) + iJahr * 1000000;
                }
                catch { RegisterNr = 0; }
            } 
        }
    } 
} 
