using System;
using System.IO;

namespace torteDor {
    /// <summary>
    /// Pohled na přijatý dokument – soubor a z něj vyextrahované údaje
    /// (název souboru, číslo dokumentu, odběratel a jeho DIČ).
    /// </summary>
    public class efaObj {
        /// <summary>Soubor s dokumentem.</summary>
        public FileInfo fileInfo { get; set; }

        /// <summary>Název souboru.</summary>
        public string fileName  { get; set; }

        /// <summary>Číslo dokumentu.</summary>
        public string docNumber { get; set; }

        /// <summary>Název odběratele.</summary>
        public string docOdberatel { get; set; }

        /// <summary>DIČ odběratele.</summary>
        public string docOdberatelDic { get; set; }

        /// <summary>Ctor bez parametrů – nastaví výchozí (prázdné) hodnoty.</summary>
        public efaObj() {
            // All strings start empty rather than null, so ToString and display binding never see
            // null until a caller assigns one.
            resetObject();
        }

        private void resetObject()
        {
            fileName = String.Empty;
            docNumber = String.Empty;
            docOdberatel = String.Empty;
            docOdberatelDic = String.Empty;
            fileInfo = null;
        }

        /// <summary>String reprezentace – název odběratele.</summary>
        public override string ToString() {
            // The customer name is what lists and combo boxes display, and it is empty until set.
            return docOdberatel;
        }
    }
}
