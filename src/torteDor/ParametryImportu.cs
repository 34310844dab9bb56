/*
 * Holds the module's settings as plain properties: several code strings, four folder paths, file
 * masks, switches, and the API base address with client credentials. Every constructor runs
 * ResetObject to set the defaults, and efaConfigObj fills the object from the database or saves it
 * back. Several getters change the value on read rather than on write, so a value read back can
 * differ from the one assigned.
 */
using System;
using System.Data.SqlClient;

namespace torteDor
{
    [Serializable()]
    public class ParametryImportu
    {
        /// <summary>
        /// ResetObject never touches the four path fields or _idePart. These keep their initializer
        /// or last assigned values across LoadImportParams.
        /// </summary>
        private string _ic = "--",
                       _strediskoDof = "",
                       _dbName = "",
                       _dokRadaDof = "",
                       _dokRadaDofZalohy = "",
                       _dokRadaSkk = "",
                       _useAdressUF = "",
                       _kartaCisloIS = "",
                       _kartaAltCisloIS = "",
                       _kartaPluIs = "",
                       _vnpIs = "",
                       _DofImportPath = "",
                       _DofArchivPath = "",
                       _OdfExportPath = "",
                       _OdfArchivPath = "",
                       _importMask = "",
                       _importMaskXml = "*.xml";

        private decimal _idePart = -1;

        private int _shodaSkk = 0;
        private bool _nezakladatSkk = false,
                     _zapRp = false,
                     _zapAp = false,
                     _nazevSkk = false,
                     _sumarne = false;
        private string _predObrat = "",
                       _rp = "",
                       _ap = "",
                       _kartaEanIS = "",
                       _baseUrl = "",
                       _clientId = "",
                       _clientSec = "";
        private string _peppolId = "";

        #region limited accessors
        public string StrediskoDOF {
            get { return this._strediskoDof; }
            set { this._strediskoDof = value; }
        }
        
        public string DoklRadaDof {
            get { return this._dokRadaDof; }
            set { this._dokRadaDof = value; }
        }

        public string DoklRadaDofZalohy {
            get { return this._dokRadaDofZalohy; }
            set { this._dokRadaDofZalohy = value; }
        }

        public string KartaCisloIs {
            get { return this._kartaCisloIS;}
            set { this._kartaCisloIS = value;}
        }
        public string KartaAltCisloIs
        {
            get { return this._kartaAltCisloIS; }
            set { this._kartaAltCisloIS = value; }
        }

        public string KartaPluIs
        {
            get { return this._kartaPluIs; }
            set { this._kartaPluIs = value; }
        }
        public string VnpIs {
            get { return this._vnpIs;}
            set { this._vnpIs = value;}
        }

        /// <summary>
        /// A plain int with no range check. It defaults to 0 and is saved and loaded as the shoda
        /// column.
        /// </summary>
        public int ShodaSkkIs {
            get {return this._shodaSkk;}
            set { this._shodaSkk = value;}
        }

        /// <summary>
        /// Each of the four path getters appends a backslash to the stored field when it lacks one,
        /// so the first read changes the field. "C:\in" is returned and kept as "C:\in\", and an
        /// empty path becomes "\". Assigning null makes the getter throw NullReferenceException.
        /// </summary>
        public string DofImportPath {
            get
            {
                if (!this._DofImportPath.EndsWith("\\")) { this._DofImportPath += "\\"; }
                return this._DofImportPath;
            }
            set { this._DofImportPath = value; }
        }

        public string DofArchivPath {
            get
            {
                if (!this._DofArchivPath.EndsWith("\\")) { this._DofArchivPath += "\\"; }
                    return this._DofArchivPath;
            }
            set { this._DofArchivPath = value; }
        }

        public string OdfExportPath {
            get
            {
                if (!this._OdfExportPath.EndsWith("\\")) { this._OdfExportPath += "\\"; }
                return this._OdfExportPath;
            }
            set { this._OdfExportPath = value; }
        }

        public string OdfArchivPath {
            get
            {
                if (!this._OdfArchivPath.EndsWith("\\")) { this._OdfArchivPath += "\\"; }
                return this._OdfArchivPath;
            }
            set { this._OdfArchivPath = value; }
        }

        public string ImportMask
        {
            get { return this._importMask; }
            set { this._importMask = value; }
        }

        public string PredObrat {
            get { return this._predObrat;}
            set { this._predObrat = value;}
        }

        public bool AddRP {
            get { return this._zapRp; }
            set { this._zapRp = value; }
        }

        public string RpIs {
            get { return this._rp; }
            set { this._rp = value; }
        }
        public bool AddAP {
            get { return this._zapAp; }
            set { this._zapAp = value; }
        }

        public string ApIs {
            get { return this._ap; }
            set { this._ap = value; }
        }
        public string PeppolId
        {
            get { return this._peppolId; }
            set { this._peppolId = value; }
        }
        /// <summary>
        /// The getter always returns "*.xml". An assigned value goes only to the backing field,
        /// which no shown code reads.
        /// </summary>
        public string ImportMaskXml {
            get { return "*.xml"; }
            set { _importMaskXml = value; }
        }

        /// <summary>
        /// Null is stored as an empty string. The raw value is passed through
        /// efaCoreAPI.NormalizeBaseUrl on every read, so the returned text may differ from the
        /// stored one.
        /// </summary>
        public string BaseUrl {
            get { return efaCoreAPI.NormalizeBaseUrl(this._baseUrl); }
            set { this._baseUrl = value ?? ""; }
        }

        /// <summary>
        /// ClientId and ClientSec turn null into an empty string and trim on write, so surrounding
        /// whitespace is never stored.
        /// </summary>
        public string ClientId {
            get { return this._clientId; }
            set { this._clientId = (value ?? "").Trim(); }
        }

        public string ClientSec {
            get { return this._clientSec; }
            set { this._clientSec = (value ?? "").Trim(); }
        }

        /// <summary>
        /// Only a null field yields "E". ResetObject stores an empty string, so after a reset the
        /// getter returns "" until something else is assigned.
        /// </summary>
        public string KartaEanIs {
            get { if (this._kartaEanIS == null) this._kartaEanIS = "E"; return this._kartaEanIS; }
            set { this._kartaEanIS = value; }
        }

        #endregion


        public ParametryImportu()
        {
            this.ResetObject();
        }

        public ParametryImportu(SqlConnection sCon)
        {            
            this.ResetObject();
            
        }

        public bool LoadImportParams(string Ico)
        {
            ResetObject();
            return true;
        }

        /// <summary>
        /// Sets the defaults: empty strings, false switches, 0 for ShodaSkkIs, "0" for _predObrat
        /// and "*.isdoc" for ImportMask. Leaving PeppolId empty here is what makes GetParamsFromDB
        /// compute it on the first load.
        /// </summary>
        private void ResetObject()
        {
            this._strediskoDof = "";
            this._dbName = "";
            this._dokRadaDof = "";
            this._dokRadaDofZalohy = "";
            this._dokRadaSkk = "";
            this._useAdressUF = "";
            this._kartaCisloIS = "";
            this._kartaAltCisloIS = "";
            this._kartaPluIs = "";
            this._vnpIs = "";
            this._ic = "--";

            this._shodaSkk = 0;
            this._nezakladatSkk = false;
            this._predObrat = "0";
            this._zapRp = false;
            this._zapAp = false;
            this._rp = "";
            this._ap = "";
            this._nazevSkk = false;
            this._importMaskXml = "*.xml";
            this._importMask = "*.isdoc";
            this._sumarne = false;
            this._kartaEanIS = "";
            this._baseUrl = "";
            this._clientId = "";
            this._clientSec = "";
            this._peppolId = "";
        }

    }

}
