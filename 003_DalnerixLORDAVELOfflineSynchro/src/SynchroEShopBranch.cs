/*
 * Imports e-shop data for one branch into the CDN tables, with each kind of data arriving as a
 * single XML element whose attributes carry the values. Each Import method walks the attributes of
 * its element and fills local variables or a cdn_api contractor structure. It then records the
 * outcome through UpdateConfirmation, and a new customer is created through cdn_api and the
 * CDN_PROC calls. The lookup helpers turn e-shop identifiers into local numbers by reading
 * CDN.PicoLog rows filtered by the branch's PicoID. Every import method writes failures to the
 * shared log builder before rethrowing them. SessionID must be set before a customer can be
 * created.
 */
using System;
using System.Data;
using System.Xml;
using System.Runtime.InteropServices;

using GarleNor;

using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public partial class SynchroEShopBranch
    {
        private const int DELIVERY_POSITION_ID = -1;
        private const int PAYMENT_POSITION_ID = -2;
        /// <summary>
        /// Consent category numbers in the e-shop's numbering (1 to 7). The XL_KAT_ZGODA values
        /// below use a separate numbering, so a value from one set cannot be used directly as the
        /// other.
        /// </summary>
        private const Int16 ESKLEP_KAT_ZGODA_UZYTKOWNIKA = 1;
        private const Int16 ESKLEP_KAT_REGULAMIN = 2;
        private const Int16 ESKLEP_KAT_MARKETING = 3;
        private const Int16 ESKLEP_KAT_PRZETWARZANIE = 4;
        private const Int16 ESKLEP_KAT_PROFILOWANIE = 5;
        private const Int16 ESKLEP_KAT_LOJALNOSC = 6;
        private const Int16 ESKLEP_KAT_REKLAMACJE = 7;

        private const int XL_TYP_DANEBINARNE = 14400;
        /// <summary>
        /// Consent category numbers on the XL side. The values are not in the same order as the
        /// ESKLEP_KAT set above.
        /// </summary>
        private const Int16 XL_KAT_ZGODA_INNE = 0;
        private const Int16 XL_KAT_ZGODA_REGULAMIN = 5;
        private const Int16 XL_KAT_ZGODA_MARKETING = 4;
        private const Int16 XL_KAT_ZGODA_PRZETWARZANIE = 1;
        private const Int16 XL_KAT_ZGODA_PROFILOWANIE = 3;

        /// <summary>
        /// Object type numbers used in type/number pairs. XL_TYP_KNT (32) is the type that customer
        /// lookups filter on in PicoLog, and negated it becomes the group type of an imported
        /// customer. XL_TYP_ZGODA is matched negated (-6560) as the PicoLog type of consent-kind
        /// links.
        /// </summary>
        private const Int16 XL_TYP_SLOWNIK = 8225;
        private const Int16 XL_TYP_OSOBA = 8211;
        private const Int16 XL_TYP_ZGODA = 6560;
        private const Int16 XL_TYP_KNT = 32;

        private const byte XL_POLETLM_NAZWA = 2;
        private const byte XL_POLETLM_TRESC = 3;
        private const byte XL_API_TRYBWSADOWY = 2;
        /// <summary>
        /// Static, so one value is shared by every instance in the process rather than held per
        /// branch.
        /// </summary>
        private static int XLPdfTypeID = 0;

        private const int E_FIRMA_BOOKS = 1128961;

        /// <summary>
        /// The string arguments are marshalled explicitly as BSTRs, so the CharSet setting does not
        /// apply to them. The native int result is passed back unchanged.
        /// </summary>
        [DllImport("CDN_PROC.dll", CharSet = CharSet.Auto, EntryPoint = "DANEBINARNEWSTAWC")]
        public static extern int DaneBinarneWstawC(int _ObiTyp, int _ObiNumer, int _TypID, [MarshalAs(UnmanagedType.BStr)] string _Nazwa, [MarshalAs(UnmanagedType.BStr)] string _Rozszerzenie, [MarshalAs(UnmanagedType.BStr)] string _Dane);

        //DBConnector obiekt
        private DBConnector DBConnect = new DBConnector();
        private DataAccess.DataObjects.EShopBranch branch;
        /// <summary>
        /// Built once in the constructor from the branch's PicoID and the mode of that moment.
        /// Every import method writes its error text here before rethrowing.
        /// </summary>
        private DataAccess.DataObjects.SynchroLogBuilder log;
        /// <summary>
        /// Read and written through Mode. Changing it later does not rebuild the log, which keeps
        /// the mode it was built with.
        /// </summary>
        private SynchroMode mode;
        private GarleNor.IGarleNor eShopClient;
        private string connectionString;
        /// <summary>
        /// Passed to XLNowyKontrahentSQL when ImportCustomer creates a contractor, so it must be
        /// set through SessionID before that call.
        /// </summary>
        private int sessionID;

        //---------------------------------------------------------------------
        public SynchroEShopBranch(DataAccess.DataObjects.EShopBranch branch, SynchroMode mode)
        //---------------------------------------------------------------------
        {
            // The branch reference is kept rather than copied, and later lookups read PicoID,
            // CompanyId, ContractorImportGroup and Centre from it at the time of use.
            this.branch = branch;
            this.mode = mode;
            log = new DataAccess.DataObjects.SynchroLogBuilder(branch.PicoID, mode);
            log.LogId = branch.LogId;
            eShopClient = new GarleNor.GarleNor();
        }        

        //---------------------------------------------------------------------
        public SynchroMode Mode
        //---------------------------------------------------------------------
        {
            get { return mode; }
            // Only the field changes. The log built in the constructor keeps its original mode.
            set { mode = value; }
        }

        //---------------------------------------------------------------------
        public string ConnectionString
        //---------------------------------------------------------------------
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        //---------------------------------------------------------------------
        public int SessionID
        //---------------------------------------------------------------------
        {
            get { return sessionID; }
            set { sessionID = value; }
        }

        //---------------------------------------------------------------------
        private void ImportInfoBlock(string xmlData)
        //---------------------------------------------------------------------
        {
            XmlTextReader xmlReader = null;
            XmlParserContext context = null;

            try
            {
                // The string is parsed as an element fragment with no namespaces. MoveToContent
                // skips any leading whitespace and lands on the element itself, so its attributes
                // can be walked.
                context = new XmlParserContext(null, null, null, XmlSpace.None);
                xmlReader = new XmlTextReader(xmlData, XmlNodeType.Element, context);
                xmlReader.MoveToContent();

                // An element without attributes produces no update and no error.
                if (xmlReader.HasAttributes)
                {
                    xmlReader.MoveToFirstAttribute();
                    do
                    {
                        string name = xmlReader.Name;
                        switch (name)
                        {
                            // Only these five attribute names are acted on, and all other
                            // attributes are ignored. Each value must parse as an int, otherwise
                            // it is skipped silently. For example, TSSynchrKnt="12345" calls
                            // UpdateInfoBlock("TSSynchrKnt", 12345), while TSSynchrKnt="abc" does
                            // nothing.
                            case "TSSynchrPtw":
                            case "TSSynchrTwrPtw":
                            case "TSSynchrGrupPtw":
                            case "TSSynchrKnt":
                            case "TSSynchrBinPtw":
                                {
                                    int dbValue = 0;
                                    if (int.TryParse(xmlReader.Value, out dbValue))
                                    {
                                        UpdateInfoBlock(xmlReader.Name, dbValue);
                                    }
                                    break;
                                }
                            default: { break; }
                        }
                    } while (xmlReader.MoveToNextAttribute());
                    xmlReader.MoveToElement();
                }

                return;
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so the caller still fails. The
                // finally block closes the reader on both paths.
                log.Add(SynchroLogStatus.Error, "Błąd podczas importu sekcji INFOBLOK: " + ex.Message);
                throw ex;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
        }

        //---------------------------------------------------------------------
        private void UpdateInfoBlock(string _name, int _value)
        //---------------------------------------------------------------------
        {
            // Info-block markers go through the same confirmation call as objects, told apart by
            // client 0, type -1 and number 0. The attribute name and its value travel in the last
            // two arguments.
            UpdateConfirmation(0, -1, 0, _name, _value);
        }

        //---------------------------------------------------------------------
        private void ImportConfirmation(string xmlData)
        //---------------------------------------------------------------------
        {
            XmlTextReader xmlReader = null;
            XmlParserContext context = null;

            // These defaults of 0 remain for any attribute missing from the element, and the
            // confirmation is still written with them.
            int typ = 0;
            int typID = 0;
            int clientID = 0;
            int csdnNumber = 0;
            try
            {
                context = new XmlParserContext(null, null, null, XmlSpace.None);
                xmlReader = new XmlTextReader(xmlData, XmlNodeType.Element, context);
                xmlReader.MoveToContent();

                if (xmlReader.HasAttributes)
                {
                    xmlReader.MoveToFirstAttribute();
                    do
                    {
                        switch (xmlReader.Name)
                        {
                            case "Typ":
                                // A non-numeric Typ makes Convert.ToInt32 throw. The exception
                                // reaches the catch below, and no confirmation is written.
                                typ = Convert.ToInt32(xmlReader.Value);

                                // The e-shop type is translated to an object type: 7 becomes
                                // XL_TYP_KNT (32), 71 becomes XL_TYP_OSOBA (8211), and anything
                                // else becomes 0. For example, Typ="71" ID="55" GIDNumer="900"
                                // leads to UpdateConfirmation(55, 8211, 900, "", 0).
                                switch (typ)
                                {
                                    case 7:
                                        {
                                            typID = XL_TYP_KNT; break;
                                        }
                                    case 71:
                                        {
                                            typID = XL_TYP_OSOBA; break;
                                        }
                                    default:
                                        {
                                            typID = 0; break;
                                        }
                                }
                                break;
                            case "ID":
                                clientID = Convert.ToInt32(xmlReader.Value);
                                break;
                            case "GIDNumer":
                                csdnNumber = Convert.ToInt32(xmlReader.Value);
                                break;
                            default: { break; }
                        }
                    } while (xmlReader.MoveToNextAttribute());
                    xmlReader.MoveToElement();
                }

                // Reached even when the element had no attributes, in which case all arguments are
                // 0.
                UpdateConfirmation(clientID, typID, csdnNumber, "", 0);

                return;
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia potwierdzenia " +  ex.Message);
                throw ex;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
        }        


        //-----------------------------------------------------------------------------------------------
        private int ImportCustomer(string xmlData)
        //-----------------------------------------------------------------------------------------------
        {
            XmlTextReader xmlReader = null;
            XmlParserContext context = null;

            // The structure's version suffix and the Wersja value set below are both 20230, and
            // ErrorDescription is asked for the same version.
            cdn_api.XLKontrahentSQLInfo_20230 KntSQLInfo = new cdn_api.XLKontrahentSQLInfo_20230();

            int clientID = 0;

            try
            {
                context = new XmlParserContext(null, null, null, XmlSpace.None);
                xmlReader = new XmlTextReader(xmlData, XmlNodeType.Element, context);
                xmlReader.MoveToContent();

                if (xmlReader.HasAttributes)
                {
                    xmlReader.MoveToFirstAttribute();
                    do
                    {
                        // The helper handles one attribute per call. It returns a new clientID
                        // only for the ID attribute and otherwise hands back the value it was
                        // given, so the ID survives the whole loop.
                        clientID = WypelnijKntInfoZXMLa(xmlReader, ref KntSQLInfo, clientID);

                    } while (xmlReader.MoveToNextAttribute());
                    xmlReader.MoveToElement();
                }

                // These fields are set after the loop, so no attribute can change them. Akronim
                // depends on clientID, so it can only be built once ID has been read.
                KntSQLInfo.Wersja = 20230;
                KntSQLInfo.Akronim = this.CreateAcronym(clientID);
                KntSQLInfo.Typ = 16;
                // The group type is stored negated, giving -32 for the import group of the
                // branch's company.
                KntSQLInfo.GrpTyp = -1 * XL_TYP_KNT;
                KntSQLInfo.GrpFirma = this.branch.CompanyId;
                KntSQLInfo.GrpNumer = branch.ContractorImportGroup.GidNumer;
                // ESklep is 1 on the update and mapping paths. It is reset to 0 just before a new
                // contractor is created.
                KntSQLInfo.ESklep = 1;

                bool _customerAnonim = false;
                // Looks up the PicoLog link between this branch's e-shop ID and a contractor. A
                // result of 0 means no link exists yet.
                int customerID = this.CustomerExists(clientID, ref _customerAnonim);

                if (customerID == 0)
                {

                    // The NIP/e-mail mapping is consulted only when there is no PicoLog link. A
                    // match is confirmed and returned at once, and it is updated only when
                    // ShouldUpdateCustomer allows it.
                    int customerIDFromMappingTable = GetKntMappedId(KntSQLInfo.NipE, KntSQLInfo.EMail);
                    if (customerIDFromMappingTable > 0)
                    {
                        KntSQLInfo.GIDNumer = customerIDFromMappingTable;

                        if (ShouldUpdateCustomer())
                            this.UpdateCustomer(KntSQLInfo);

                        this.UpdateConfirmation(clientID, XL_TYP_KNT, KntSQLInfo.GIDNumer, KntSQLInfo.Akronim, 0);
                        return KntSQLInfo.GIDNumer;
                    }
                }

                // Decision for customer ID 15. With no link, no mapping and GIDNumer 0 or absent,
                // a new contractor is created. With no link but GIDNumer="500", the else branch
                // updates 500. With a link to 320, the else branch updates 320 whatever GIDNumer
                // says.
                if ((KntSQLInfo.GIDNumer == 0) && (customerID == 0))
                {
                    KntSQLInfo.ESklep = 0;
                    int ret = cdn_api.cdn_api.XLNowyKontrahentSQL(this.sessionID, KntSQLInfo);

                    if (ret != 0)
                    {
                        // A failed creation is only logged, not thrown, so the method carries on
                        // and returns whatever GIDNumer the structure then holds. No confirmation,
                        // customer update or FrsAplikacje call is made for it.
                        log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia kontrahenta " + KntSQLInfo.Akronim + " " + ErrorDescription(20230, FunCode.NowyKontrahent, ret) + " " + KntSQLInfo.OpisBledu + " - " + xmlData);
                    }
                    else
                    {
                        // After a successful creation the link is confirmed first. The contractor
                        // is then updated by number and attached to the branch's centre through
                        // InsertFrsAplikacje.
                        this.UpdateConfirmation(clientID, XL_TYP_KNT, KntSQLInfo.GIDNumer, KntSQLInfo.Akronim, 0);
                        this.UpdateCustomer(KntSQLInfo.GIDNumer);
                        this.InsertFrsAplikacje(KntSQLInfo.GIDNumer, branch.Centre.CentreID);
                    }
                }
                else
                {
                    // In this branch the number from the PicoLog link is what gets updated and
                    // confirmed; without a link, the positive GIDNumer the message carried.
                    if (customerID != 0)
                        KntSQLInfo.GIDNumer = customerID;
                    this.UpdateCustomer(KntSQLInfo);
                    this.UpdateConfirmation(clientID, XL_TYP_KNT, KntSQLInfo.GIDNumer, KntSQLInfo.Akronim, 0);
                }
                // The caller receives the contractor number resolved by whichever path ran.
                return KntSQLInfo.GIDNumer;
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia kontrahenta " + KntSQLInfo.Akronim + " - " + ex.Message);
                throw ex;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }            
        }

        //------------------------------------------------------------------------------------------------
        private static int WypelnijKntInfoZXMLa(XmlTextReader xmlReader, ref cdn_api.XLKontrahentSQLInfo_20230 KntSQLInfo, int clientID)
        //------------------------------------------------------------------------------------------------
        {
           
            // Attribute order matters for the street. Ulica replaces the field, while NrBudynek
            // and NrLokal append to whatever is already there. An Ulica that arrives after the
            // numbers therefore drops them.
            switch (xmlReader.Name)
            {
                case "ID":
                    {
                        clientID = Convert.ToInt32(xmlReader.Value);
                        break;
                    }
                case "GIDNumer":
                    {
                        // Zero or negative numbers are stored as 0, which ImportCustomer treats as
                        // "no number given".
                        if(Convert.ToInt32(xmlReader.Value) > 0)
                            KntSQLInfo.GIDNumer = Convert.ToInt32(xmlReader.Value);
                        else
                            KntSQLInfo.GIDNumer = 0;
                        break;
                    }
                case "Nazwa1":
                    {
                        KntSQLInfo.Nazwa1 = xmlReader.Value;
                        break;
                    }
                case "Nazwa2":
                    {
                        KntSQLInfo.Nazwa2 = xmlReader.Value;
                        break;
                    }
                case "Nazwa3":
                    {
                        KntSQLInfo.Nazwa3 = xmlReader.Value;
                        break;
                    }
                case "Miasto":
                    {
                        KntSQLInfo.Miasto = xmlReader.Value;
                        break;
                    }
                case "KodP":
                    {
                        KntSQLInfo.KodP = xmlReader.Value;
                        break;
                    }
                case "Ulica":
                    {
                        KntSQLInfo.Ulica = xmlReader.Value;
                        break;
                    }
                case "NrBudynek":
                    {
                        // For example, Ulica="Lipowa", NrBudynek="5" and NrLokal="2" give "Lipowa
                        // 5/2".
                        KntSQLInfo.Ulica = KntSQLInfo.Ulica + " " + xmlReader.Value;
                        break;
                    }
                case "NrLokal":
                    {
                        // A blank or whitespace-only flat number adds nothing, so no trailing "/"
                        // appears.
                        if(!string.IsNullOrWhiteSpace(xmlReader.Value))
                            KntSQLInfo.Ulica = KntSQLInfo.Ulica + "/" + xmlReader.Value;
                        break;
                    }
                case "Adres":
                    {
                        KntSQLInfo.Adres = xmlReader.Value;
                        break;
                    }
                case "Wojewodztwo":
                    {
                        KntSQLInfo.Wojewodztwo = xmlReader.Value;
                        break;
                    }
                case "NIP":
                    {
                        KntSQLInfo.NipE = xmlReader.Value;
                        break;
                    }
                case "NIPUE":
                    {
                        KntSQLInfo.NipPrefiks = xmlReader.Value;
                        break;
                    }
                case "Kraj":
                    {
                        KntSQLInfo.Kraj = xmlReader.Value;
                        break;
                    }
                case "Regon":
                    {
                        KntSQLInfo.Regon = xmlReader.Value;
                        break;
                    }
                case "Email":
                    {
                        KntSQLInfo.EMail = xmlReader.Value;
                        break;
                    }
                case "Telefon":
                    {
                        KntSQLInfo.Telefon1 = xmlReader.Value;
                        break;
                    }
                case "Waluta":
                    {
                        // Any Waluta attribute that is present marks the contractor as
                        // foreign-currency, even when its value is empty.
                        KntSQLInfo.Dewizowe = 1;
                        KntSQLInfo.Symbol = xmlReader.Value;
                        break;
                    }
                case "Typ":
                    {
                        // Typ 0 gives Status 2, and any other number gives Status 1. A non-numeric
                        // value throws.
                        if (Convert.ToInt32(xmlReader.Value) == 0)
                            KntSQLInfo.Status = 2;
                        else
                            KntSQLInfo.Status = 1;

                        
                        break;
                    }
                case "Pesel":
                    {
                        KntSQLInfo.Pesel = xmlReader.Value;
                        break;
                    }
                case "TypTransakcji":
                    {
                        // Values of 0 or below fall back to 1. For example, TypTransakcji="0"
                        // gives ExpoKraj 1, and "3" keeps 3.
                        if( Convert.ToInt32(xmlReader.Value) > 0)
                            KntSQLInfo.ExpoKraj = Convert.ToInt32(xmlReader.Value);
                        else
                            KntSQLInfo.ExpoKraj = 1;                       
                       
                        break;
                    }
            }
            return clientID;
        }

        //---------------------------------------------------------------------
        private void InsertFrsAplikacje(int KntGIDNumer, int FrsID)
        //---------------------------------------------------------------------
        {
            try
            {
                // Runs the stored procedure that links the contractor to the given centre. The
                // using block disposes the command even when execution throws.
                using (DBSp dbSp = new DBSp("CDN.ESKLEP_ImportFrsAplikacjeKnt", 0))
                {
                    // Dodać wszystkie parametry dowolnej procedury składowiskowej.
                    dbSp.Parameters.Add(DB.UtworzParametr("@FrsID",      DbType.Int32, 4,    FrsID,          "",  dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@Knt_GIDNumer", DbType.Int32, 4,    KntGIDNumer,    "",  dbSp.Cmd, DataRowVersion.Current));
                    // Wywołać procedurę składowiskową
                    dbSp.ExecNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The contractor number and centre ID are included in the message so the failing
                // pair can be found. The exception is then rethrown, which stops ImportCustomer as
                // well.
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia FrsAplikacje (" + KntGIDNumer.ToString() + "," + FrsID.ToString() + ") - " + ex.Message);
                throw ex;
            }
        }

        //---------------------------------------------------------------------
        private int CustomerExists(int _customerID, ref bool _customerAnonim)
        //---------------------------------------------------------------------
        {
            int _returnValue = 0;
            _customerAnonim = false;
            string commandText = "";
            // Two dialects are needed. The PSQL form selects plain columns, while the other form
            // assigns pcl_obinumer and knt_anonim into the @gidnumer and @anonim output
            // parameters. Both match the PicoLog row for this branch's PicoID and e-shop ID joined
            // to its contractor card.
            if (DB.IsPSQL)
                commandText = string.Format("select pcl_obinumer, knt_anonim from cdn.picolog join cdn.kntkarty on pcl_obityp = knt_gidtyp and pcl_obinumer = knt_gidnumer where pcl_pckid = {0} and pcl_obiektid = {1} and pcl_obityp =32", DB.ParamName("@pckid"), DB.ParamName("@obiektid"));
            else
                commandText = string.Format("select {0} = pcl_obinumer,{1} = knt_anonim from cdn.picolog join cdn.kntkarty on pcl_obityp = knt_gidtyp and pcl_obinumer = knt_gidnumer where pcl_pckid = {2} and pcl_obiektid = {3} and pcl_obityp =32",
                    DB.ParamName("@gidnumer"), DB.ParamName("@anonim"), DB.ParamName("@pckid"), DB.ParamName("@obiektid"));
            using (DBText dbText = new DBText(string.Format(commandText)))
            {
                //Tworzenie 2 parametrów wyjściowych

                IDbDataParameter GIDNumer = DB.UtworzParametr("@gidnumer", DbType.Int32, 4, DBNull.Value, "", dbText.Cmd, DataRowVersion.Current);
                GIDNumer.Direction = ParameterDirection.Output;

                // The anonim flag is Int16 under PSQL and Boolean otherwise. Convert.ToBoolean
                // turns any non-zero Int16 into true.
                IDbDataParameter Anonim = DB.UtworzParametr("@anonim", DB.IsPSQL ? DbType.Int16 : DbType.Boolean, 1, DBNull.Value, "", dbText.Cmd, DataRowVersion.Current);
                Anonim.Direction = ParameterDirection.Output;

                //Dodanie parametrów do obiektu DB
                dbText.Parameters.Add(GIDNumer);
                dbText.Parameters.Add(Anonim);
                //
                dbText.Parameters.Add(DB.UtworzParametr("@pckid", DbType.Int32, 4, this.branch.PicoID, "", dbText.Cmd, DataRowVersion.Current));
                dbText.Parameters.Add(DB.UtworzParametr("@obiektid", DbType.Int32, 4, _customerID, "", dbText.Cmd, DataRowVersion.Current));
                        
                // Values are read from the output parameters only after execution. DBNull, which
                // is what remains when no row matched, becomes 0 and false.
                dbText.ExecNonQuery(); //Wykonanie tekstu  

                //Pobranie parametrów wyjściowych  
                _returnValue = GIDNumer.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDNumer.Value);
                _customerAnonim = Anonim.Value == DBNull.Value ? false : Convert.ToBoolean(Anonim.Value);
            }

            return _returnValue;
        }

        //---------------------------------------------------------------------
        private int GetCustomerID(int _customerID, out int kntTyp, out int kntFirma)
        //---------------------------------------------------------------------
        {
            int _returnValue = 0;
            string commandText = "";
            // Same PicoLog-to-contractor join as CustomerExists, but it also returns the
            // contractor's type and company through out parameters.
            if (DB.IsPSQL)
                commandText = string.Format("SELECT PcL_ObiNumer, Knt_GidTyp, Knt_GIDFirma FROM CDN.PicoLog JOIN CDN.KntKarty ON PcL_ObiTyp = Knt_GIDTyp AND PcL_ObiNumer = Knt_GIDNumer WHERE PcL_PcKID = {0} AND PcL_ObiektID = {1} AND PcL_ObiTyp =32", DB.ParamName("@PcKID"), DB.ParamName("@ObiektID"));
            else
                commandText = string.Format("SELECT {0} = PcL_ObiNumer, {1} = Knt_GidTyp, {2} = Knt_GIDFirma FROM CDN.PicoLog JOIN CDN.KntKarty ON PcL_ObiTyp = Knt_GIDTyp AND PcL_ObiNumer = Knt_GIDNumer WHERE PcL_PcKID = {3} AND PcL_ObiektID = {4} AND PcL_ObiTyp =32", DB.ParamName("@GIDNumer"), DB.ParamName("@KntTyp"), DB.ParamName("@KntFirma"), DB.ParamName("@PcKID"), DB.ParamName("@ObiektID"));
            using (DBText dbText = new DBText(string.Format(commandText)))
            {
                //Tworzenie 3 parametrów wyjściowych

                IDbDataParameter GIDNumer = DB.UtworzParametr("@GIDNumer", DbType.Int32, 4, 0, "", dbText.Cmd, DataRowVersion.Current);
                GIDNumer.Direction = ParameterDirection.Output;

                IDbDataParameter KntTyp = DB.UtworzParametr("@KntTyp", DbType.Int16, 2, 0, "", dbText.Cmd, DataRowVersion.Current);
                KntTyp.Direction = ParameterDirection.Output;

                IDbDataParameter KntFirma = DB.UtworzParametr("@KntFirma", DbType.Int32, 4, 0, "", dbText.Cmd, DataRowVersion.Current);
                KntFirma.Direction = ParameterDirection.Output;

                //Dodanie parametrów do obiektu DB
                dbText.Parameters.Add(GIDNumer);
                dbText.Parameters.Add(KntTyp);
                dbText.Parameters.Add(KntFirma);
                //
                dbText.Parameters.Add(DB.UtworzParametr("@PcKID", DbType.Int32, 4, this.branch.PicoID, "", dbText.Cmd, DataRowVersion.Current));
                dbText.Parameters.Add(DB.UtworzParametr("@ObiektID", DbType.Int32, 4, _customerID, "", dbText.Cmd, DataRowVersion.Current));
                        
                dbText.ExecNonQuery(); //Wykonanie tekstu  

                //Pobranie parametrów wyjściowych  
                _returnValue = GIDNumer.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDNumer.Value);
                // Both out values are assigned on every successful run, with 0 when the lookup
                // yields DBNull.
                kntTyp = KntTyp.Value == DBNull.Value ? 0 : Convert.ToInt32(KntTyp.Value);
                kntFirma = KntFirma.Value == DBNull.Value ? 0 : Convert.ToInt32(KntFirma.Value);
            }

            return _returnValue;
        }

        //---------------------------------------------------------------------
        private int GetZgodaOsobyID(Guid ID)
        //---------------------------------------------------------------------
        {
            int _returnValue = 0;
            string commandText = "";
            // Finds the ID of a consent held by a contact person (Zgo_ObiTyp 8211) of a
            // contractor. The consent kind must be linked in PicoLog, under type -6560 and this
            // branch's PicoID, to the e-shop object identified by the Guid.
            if (DB.IsPSQL)
                commandText = string.Format("SELECT Zgo_ID FROM CDN.Zgody JOIN CDN.KntOsoby ON KnS_KntTyp = {0} AND KnS_KntNumer = Zgo_ObiNumer AND Kns_KntLp = Zgo_ObiLp JOIN CDN.PicoLog ON Pcl_ObiNumer = Zgo_RodzajZgody AND PcL_ObiTyp = {1} WHERE Pcl_ObiektGUID = {2} AND Pcl_PckID =  {3} AND Zgo_ObiTyp = {4}",
                    DB.ParamName("@TypKnt"), DB.ParamName("@TypZgoda"),  DB.ParamName("@ObiektID"), DB.ParamName("@PcKID"), DB.ParamName("@TypOsoba"));
            else
                commandText = string.Format("SELECT {0} = Zgo_ID FROM CDN.Zgody JOIN CDN.KntOsoby ON KnS_KntTyp = {1} AND KnS_KntNumer = Zgo_ObiNumer AND Kns_KntLp = Zgo_ObiLp JOIN CDN.PicoLog ON Pcl_ObiNumer = Zgo_RodzajZgody AND PcL_ObiTyp = {2} WHERE Pcl_ObiektGUID = {3} AND Pcl_PckID =  {4} AND Zgo_ObiTyp = {5}",
                    DB.ParamName("@GIDNumer"), DB.ParamName("@TypKnt"), DB.ParamName("@TypZgoda"), DB.ParamName("@ObiektID"), DB.ParamName("@PcKID"), DB.ParamName("@TypOsoba"));
            using (DBText dbText = new DBText(commandText))
            {
                //Tworzenie parametru wyjściowego

                IDbDataParameter GIDNumer = DB.UtworzParametr("@GIDNumer", DbType.Int32, 4, 0, "", dbText.Cmd, DataRowVersion.Current);
                GIDNumer.Direction = ParameterDirection.Output;

                //Dodanie parametrów do obiektu DB
                dbText.Parameters.Add(GIDNumer);
                //
                dbText.Parameters.Add(DB.UtworzParametr("@PcKID", DbType.Int32, 4, this.branch.PicoID, "", dbText.Cmd, DataRowVersion.Current));
                dbText.Parameters.Add(DB.UtworzParametr("@TypZgoda", DbType.Int32, 4, -XL_TYP_ZGODA, "", dbText.Cmd, DataRowVersion.Current)); //-6560
                // Guid.ToString() uses the default 36-character hyphenated form, so the PicoLog
                // GUID column must hold that same text to match.
                dbText.Parameters.Add(DB.UtworzParametr("@ObiektID", DbType.String, 256, ID.ToString(), "", dbText.Cmd, DataRowVersion.Current));
                dbText.Parameters.Add(DB.UtworzParametr("@TypKnt", DbType.Int32, 4, XL_TYP_KNT, "", dbText.Cmd, DataRowVersion.Current)); //32
                dbText.Parameters.Add(DB.UtworzParametr("@TypOsoba", DbType.Int32, 4, XL_TYP_OSOBA, "", dbText.Cmd, DataRowVersion.Current)); //8211
                dbText.ExecNonQuery(); //Wykonanie tekstu  

                //Pobranie parametrów wyjściowych  
                _returnValue = GIDNumer.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDNumer.Value);
            }

            return _returnValue;
        }
        
        //---------------------------------------------------------------------
        private int GetRodzajZgodySlwID(Guid ID)
        //---------------------------------------------------------------------
        {
            int _returnValue = 0;
            string commandText = "";
            // The type is concatenated into the text rather than passed as a parameter. "-"
            // followed by 6560 yields the literal -6560, and the digits contain no braces, so
            // string.Format still works.
            if (DB.IsPSQL)
                commandText = string.Format("SELECT PcL_ObiNumer FROM CDN.PicoLog WHERE PcL_PcKID = {0} AND PcL_ObiektGUID = {1} AND PcL_ObiTyp = -" + XL_TYP_ZGODA, DB.ParamName("@PcKID"), DB.ParamName("@ObiektID"));
            else
                commandText = string.Format("SELECT {0} = PcL_ObiNumer FROM CDN.PicoLog WHERE PcL_PcKID = {1} AND PcL_ObiektGUID = {2} AND PcL_ObiTyp = -" + XL_TYP_ZGODA, DB.ParamName("@GIDNumer"), DB.ParamName("@PcKID"), DB.ParamName("@ObiektID"));
            using (DBText dbText = new DBText(commandText))
            {
                //Tworzenie parametru wyjściowego

                IDbDataParameter GIDNumer = DB.UtworzParametr("@GIDNumer", DbType.Int32, 4, 0, "", dbText.Cmd, DataRowVersion.Current);
                GIDNumer.Direction = ParameterDirection.Output;

                //Dodanie parametrów do obiektu DB
                dbText.Parameters.Add(GIDNumer);
                //
                dbText.Parameters.Add(DB.UtworzParametr("@PcKID", DbType.Int32, 4, this.branch.PicoID, "", dbText.Cmd, DataRowVersion.Current));
                // The 36-character Guid text fits within the 50-character parameter size. A result
                // of 0 means no consent-kind link exists for this branch.
                dbText.Parameters.Add(DB.UtworzParametr("@ObiektID", DbType.String, 50, ID.ToString(), "", dbText.Cmd, DataRowVersion.Current));
                dbText.ExecNonQuery(); //Wykonanie tekstu  

                //Pobranie parametrów wyjściowych  
                _returnValue = GIDNumer.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDNumer.Value);
            }

            return _returnValue;
        }
    }
}
