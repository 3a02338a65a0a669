/*
 * Turns one e-shop complaint, given as the attributes of a single XML element, into a new
 * complaint document in the XL database through the CDN.XLNowaReklamacja stored procedure.
 * ImportComplaint reads the attributes in document order and collects procedure arguments in a
 * dictionary keyed by parameter name. Several attributes are resolved through lookups on the
 * partial class, such as the order, the order line, the customer and the task. If no complaint
 * with the same external ID already exists for this branch, it creates the complaint and then
 * links it back to its order through CDN.ESKLEP_AktualizujReklamacje. Failures are logged and
 * rethrown, and an existing complaint is only logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Text;
using System.Xml;


using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;


namespace Dalnerix.LORDAVEL.Offline.Synchro
{

    public partial class SynchroEShopBranch
    {

        #region ImportComplaint

        /// <summary>
        /// complaintDict is the list of dictionary nodes that GetDefectDescription searches for the
        /// defect text; xmlData must hold one element whose attributes carry the complaint.
        /// </summary>
        public void ImportComplaint(String xmlData, XmlNodeList complaintDict)
        {
            XmlTextReader xmlDatatxtReader = null;
            try
            {
                // Parsing xmlData as an element fragment with an empty context lets the string be
                // a bare element rather than a whole document.
                XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
                xmlDatatxtReader = new XmlTextReader(xmlData, XmlNodeType.Element, context);
                // With DTD processing prohibited, a DTD in the input makes the reader throw, which
                // the catch block below logs and rethrows.
                xmlDatatxtReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlDatatxtReader.MoveToContent();

                // An element without attributes is skipped silently: nothing is inserted and
                // nothing is logged.
                if (xmlDatatxtReader.HasAttributes)
                {
                    string description = string.Empty;
                    string rekWiad = string.Empty;
                    string date = string.Empty;

                    int complaintID = 0;
                    int productID = 0;

                    // order stays an empty dictionary when RekZamID is absent, so
                    // UpdateComplaintForeignNumber would then fail on its first key lookup.
                    Dictionary<string, object> order = new Dictionary<string, object>();

                    // Every argument is added to dbSp before ExecNonQuery; values are first
                    // gathered in valueDict because the attributes can arrive in any order.
                    using (DBSp dbSp = new DBSp("CDN.XLNowaReklamacja", 0))
                    {
                        Dictionary<string, object> valueDict = new Dictionary<string, object>();

                        // The return value is read only when the procedure leaves @Id empty, and
                        // it becomes the error number in the exception message.
                        IDbDataParameter returnValParam = DB.UtworzParametr("@ReturnVal", DbType.Int32, 4, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current);
                        returnValParam.Direction = ParameterDirection.ReturnValue;
                        dbSp.Parameters.Add(returnValParam);

                        // The do/while assumes at least one attribute, which HasAttributes has
                        // already guaranteed. Unrecognised attribute names fall through the switch
                        // and are ignored.
                        xmlDatatxtReader.MoveToFirstAttribute();

                        do
                        {
                            switch (xmlDatatxtReader.Name)
                            {
                                // The same attribute supplies the external document number as text
                                // and the external ID as an integer. A non-numeric value makes
                                // Convert.ToInt32 throw.
                                case "RekID":
                                    valueDict.Add("@DokumentObcy", xmlDatatxtReader.Value);
                                    complaintID = Convert.ToInt32(xmlDatatxtReader.Value);
                                    valueDict.Add("@ZewnetrznyId", complaintID);
                                    break;
                                case "RekZamID":
                                    // GetOrder runs during parsing, and the same dictionary is
                                    // passed to UpdateComplaintForeignNumber after the insert, so
                                    // the zan_gid*, zan_zam* and zan_rodzaj keys must also be
                                    // present.
                                    order = GetOrder(Convert.ToInt32(xmlDatatxtReader.Value));
                                    if (order == null) throw new Exception("Zamówienie nie istnieje w bazie XL-a");
                                    valueDict.Add("@KnATyp", order["zan_knatyp"]);
                                    valueDict.Add("@KnANumer", order["zan_knanumer"]);
                                    valueDict.Add("@KnDTyp", order["zan_kndtyp"]);
                                    valueDict.Add("@KnDFirma", order["zan_kndfirma"]);
                                    valueDict.Add("@KnDNumer", order["zan_kndnumer"]);
                                    valueDict.Add("@AdWTyp", order["zan_adwtyp"]);
                                    valueDict.Add("@AdWNumer", order["zan_adwnumer"]);
                                    break;
                                case "RekZamElemID":
                                    Dictionary<string, object> document;
                                    document = GetDocument(Convert.ToInt32(xmlDatatxtReader.Value));

                                    // Unlike the order and the customer, a missing order line is
                                    // not an error; the three source fields are sent as database
                                    // NULLs.
                                    if (document == null)
                                    {
                                        valueDict.Add("@ZrdTyp", DBNull.Value);
                                        valueDict.Add("@ZrdNumer", DBNull.Value);
                                        valueDict.Add("@ZrdLp", DBNull.Value);
                                    }
                                    else
                                    {
                                        valueDict.Add("@ZrdTyp", document["trs_gidtyp"]);
                                        valueDict.Add("@ZrdNumer", document["trs_gidnumer"]);
                                        valueDict.Add("@ZrdLp", document["trs_gidlp"]);
                                    }
                                    break;
                                case "RekIlosc":
                                    // The invariant culture makes "2.5" parse as 2.5 whatever the
                                    // server locale is. The value is converted to the base unit
                                    // later, once every parameter exists.
                                    valueDict.Add("@Ilosc", Convert.ToDecimal(xmlDatatxtReader.Value, CultureInfo.InvariantCulture));
                                    break;
                                case "RekDataWys":
                                    // The timestamp becomes a date, which supplies the year, the
                                    // month and a day count for the procedure.
                                    int rekDataWys = Convert.ToInt32(xmlDatatxtReader.Value);
                                    DateTime dataWys = TimestampToDate(rekDataWys);

                                    valueDict.Add("@Rok", dataWys.Year);
                                    valueDict.Add("@Miesiac", dataWys.Month);
                                    // DataWyst counts whole days from the fixed base date in the
                                    // code, because TimeSpan.Days drops any time of day. A date
                                    // three days and six hours after the base gives 3.
                                    valueDict.Add("@DataWyst", (dataWys - new DateTime(1800, 12, 28)).Days);
                                    break;
                                case "RekKntID":
                                    int customerType, customerCompany;
                                    // GetCustomerID returns the customer number and fills the type
                                    // and company through out parameters. A number of 0 is treated
                                    // as a customer that does not exist.
                                    int customerNumber = GetCustomerID(Convert.ToInt32(xmlDatatxtReader.Value), out customerType, out customerCompany);
                                    if (customerNumber == 0) throw new Exception("Kontrahent nie istnieje w bazie XL-a");

                                    valueDict.Add("@KntNumer", customerNumber);
                                    valueDict.Add("@KntTyp", customerType);
                                    valueDict.Add("@KntFirma", customerCompany);
                                    break;
                                case "RekDataWady":
                                    int rekDataWady = Convert.ToInt32(xmlDatatxtReader.Value);
                                    DateTime dataWady = TimestampToDate(rekDataWady);
                                    // ToShortDateString follows the current culture, so the text
                                    // at the start of @Opis depends on the server's regional
                                    // settings.
                                    date = dataWady.ToShortDateString();
                                    break;
                                case "RekDefektID":
                                    // The defect text goes to both @Przyczyna and @Opis. An
                                    // unmatched defect ID yields an empty string rather than an
                                    // error.
                                    description = GetDefectDescription(Convert.ToInt32(xmlDatatxtReader.Value), complaintDict);
                                    break;
                                case "RekWiad":
                                    rekWiad = xmlDatatxtReader.Value;
                                    break;
                                case "RekZadID":
                                    valueDict.Add("@Zadanie", GetDemandID(Convert.ToInt32(xmlDatatxtReader.Value)));
                                    break;
                                case "RekStatusID":
                                    // Only status "0" may be imported; any other value aborts the
                                    // whole import before anything is written.
                                    if (xmlDatatxtReader.Value != "0")
                                    {
                                        throw new Exception("Niewłaściwy status dokumentu");
                                    }
                                    break;
                                case "RekTwrID":
                                    productID = Convert.ToInt32(xmlDatatxtReader.Value);
                                    // A product ID of 0 is rejected here, but no lookup checks
                                    // that a non-zero ID exists.
                                    if (productID == 0) throw new Exception("Towar nie istnieje w bazie XL-a");
                                    valueDict.Add("@TwrNumer", productID);
                                    break;
                            }
                        } while (xmlDatatxtReader.MoveToNextAttribute());

                        // This returns the reader from the last attribute to the element itself.
                        xmlDatatxtReader.MoveToElement();

                        // The branch configuration is checked before the duplicate test, so a
                        // missing configuration fails even for a complaint that was already
                        // imported.
                        Dictionary<string, object> picoConfig = GetPicoConfig();

                        if (picoConfig == null)
                        {
                            throw new Exception("Błędne ID oddziału");
                        }

                        // The duplicate check uses the external ID and this branch's PicoID, so
                        // rerunning the same import only logs a warning instead of creating a
                        // second complaint.
                        if (!ComplaintExists(complaintID))
                        {
                            // valueDict lookups below throw KeyNotFoundException when a required
                            // attribute (RekID, RekZamID, RekZamElemID, RekIlosc, RekDataWys,
                            // RekKntID, RekZadID, RekTwrID) was missing. The catch block logs that
                            // failure like any other.
                            dbSp.Parameters.Add(DB.UtworzParametr("@RlnTyp", DbType.Int32, 4, 3584, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@DokumentObcy", DbType.String, 40, valueDict["@DokumentObcy"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KntTyp", DbType.Int32, 4, valueDict["@KntTyp"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KntFirma", DbType.Int32, 4, valueDict["@KntFirma"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KntNumer", DbType.Int32, 4, valueDict["@KntNumer"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KntLp", DbType.Int32, 4, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KnATyp", DbType.Int32, 4, valueDict["@KnATyp"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KnANumer", DbType.Int32, 4, valueDict["@KnANumer"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KnDTyp", DbType.Int32, 4, valueDict["@KnDTyp"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KnDFirma", DbType.Int32, 4, valueDict["@KnDFirma"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KnDNumer", DbType.Int32, 4, valueDict["@KnDNumer"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@KnDLp", DbType.Int16, 2, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@AdWTyp", DbType.Int32, 4, valueDict["@AdWTyp"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@AdWNumer", DbType.Int32, 4, valueDict["@AdWNumer"], "", dbSp.Cmd, DataRowVersion.Current));

                            dbSp.Parameters.Add(DB.UtworzParametr("@Rok", DbType.Int16, 2, valueDict["@Rok"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Miesiac", DbType.Int16, 1, valueDict["@Miesiac"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Seria", DbType.String, 5, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Numer", DbType.Int32, 4, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));

                            // The centre ID here and the warehouse number in @Mag both come from
                            // the branch configuration, not from the XML.
                            dbSp.Parameters.Add(DB.UtworzParametr("@FrsId", DbType.Int32, 4, picoConfig["pck_centrumid"], "", dbSp.Cmd, DataRowVersion.Current));

                            dbSp.Parameters.Add(DB.UtworzParametr("@ZrdTyp", DbType.Int16, 2, valueDict["@ZrdTyp"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@ZrdNumer", DbType.Int32, 4, valueDict["@ZrdNumer"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@ZrdLp", DbType.Int16, 2, valueDict["@ZrdLp"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@DokNumer", DbType.String, 40, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@TwrTyp", DbType.Int16, 2, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@TwrNumer", DbType.Int32, 4, valueDict["@TwrNumer"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Ilosc", DbType.Decimal, 7, valueDict["@Ilosc"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@JmFormat", DbType.Int32, 4, 4, "", dbSp.Cmd, DataRowVersion.Current));
                            // The defect text alone is the reason; @Opis below adds the defect
                            // date and the customer's message.
                            dbSp.Parameters.Add(DB.UtworzParametr("@Przyczyna", DbType.String, 256, description, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Zadanie", DbType.Int32, 4, valueDict["@Zadanie"], "", dbSp.cmd, DataRowVersion.Current));
                            // The description is the defect date, a space, the defect text, a line
                            // break and the message. With no RekDataWady, date is empty and the
                            // text starts with a space.
                            dbSp.Parameters.Add(DB.UtworzParametr("@Opis", DbType.String, 256, date + " " + description + Environment.NewLine + rekWiad, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@DataWyst", DbType.Int32, 4, valueDict["@DataWyst"], "", dbSp.cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@RodId", DbType.Int32, 4, -1, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Stan", DbType.Int32, 4, 10, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@OpeNumer", DbType.Int32, 4, GetOperatorID(), "", dbSp.Cmd, DataRowVersion.Current));
                            // The branch PicoID is passed here; ComplaintExists matches it against
                            // RLN_ZewnetrznySys on the next import.
                            dbSp.Parameters.Add(DB.UtworzParametr("@PicoId", DbType.Int32, 4, branch.PicoID, "", dbSp.Cmd, DataRowVersion.Current));

                            // @Id is output only. A DBNull after execution is the failure signal
                            // checked below.
                            IDbDataParameter idParam = DB.UtworzParametr("@Id", DbType.Int32, 4, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current);
                            idParam.Direction = ParameterDirection.Output;
                            dbSp.Parameters.Add(idParam);

                            IDbDataParameter documentNrParam = DB.UtworzParametr("@DokumentNr", DbType.String, 40, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current);
                            documentNrParam.Direction = ParameterDirection.Output;
                            dbSp.Parameters.Add(documentNrParam);

                            dbSp.Parameters.Add(DB.UtworzParametr("@Wsk", DbType.Int16, 2, 0, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@GenAut", DbType.Int16, 2, 0, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Mag", DbType.Int32, 4, picoConfig["pck_magnumer"], "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@ZewnetrznyId", DbType.Int32, 4, complaintID, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@Url", DbType.String, 255, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@OpisNaglowek", DbType.String, 2000, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@CechaOpis", DbType.String, 250, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            dbSp.Parameters.Add(DB.UtworzParametr("@RLEOldElemId", DbType.Int32, 4, DBNull.Value, "", dbSp.Cmd, DataRowVersion.Current));
                            

                            // @Ilosc still holds the raw XML quantity at this point. It is
                            // replaced in place with GetAmountInBaseUnit's result for productID,
                            // and this must happen before ExecNonQuery.
                            dbSp.Parameters["@Ilosc"].Value = GetAmountInBaseUnit(productID, Convert.ToDecimal(dbSp.Parameters["@Ilosc"].Value));

                            dbSp.ExecNonQuery();

                            // The procedure reports failure by leaving @Id empty rather than by
                            // throwing, so the return value is turned into an exception here.
                            if (idParam.Value.Equals(DBNull.Value))
                            {
                                throw new Exception("Procedura CDN.XLNowaReklamacja zwróciła błąd nr " + Convert.ToInt32(returnValParam.Value));
                            }

                            // The link to the order is written only after the complaint exists,
                            // using the new complaint ID.
                            UpdateComplaintForeignNumber(Convert.ToInt32(idParam.Value), order);
                        }
                        else
                        {
                            // A duplicate is not an error: the method returns normally and the
                            // caller continues.
                            log.Add(SynchroLogStatus.Warning, "Reklamacja o ID=" + complaintID + " została już dodana");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the lookups and the parsing, is logged once here and
                // then rethrown to the caller.
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia reklamacji - " + ex.Message);
                throw ex;
            } 
            finally
            {
                // The reader is closed on success, on a skipped duplicate and on failure; it stays
                // null if construction itself failed.
                if (xmlDatatxtReader != null) xmlDatatxtReader.Close();
            }
        }
        #endregion

        #region private methods

        private bool ComplaintExists(int ComplaintID)
        {
            bool result = false;
            string query = "";
            // The two database engines get different SQL: the non-PSQL form assigns RLN_Id to the
            // @RLNId output parameter, while the PSQL form only selects it.
            if (DB.IsPSQL)
            {
                query = String.Format("SELECT RLN_Id FROM CDN.ReklNag WHERE RLN_ZewnetrznyID = {0} AND RLN_ZewnetrznySys = {1}", DB.ParamName("@ComplaintID"), DB.ParamName("@eShopID"));
            }
            else
            {
                // If no row matches, the assignment never runs and @RLNId keeps its initial
                // DBNull, which gives false below.
                query = String.Format("SELECT {0} = RLN_Id FROM CDN.ReklNag WHERE RLN_ZewnetrznyID = {1} AND RLN_ZewnetrznySys = {2}", DB.ParamName("@RLNId"), DB.ParamName("@ComplaintID"), DB.ParamName("@eShopID"));
            }

            using (DBText dbText = new DBText(string.Format(query)))
            {
                IDbDataParameter RLNIdParam = DB.UtworzParametr("@RLNId", DbType.Int32, 4, DBNull.Value, "", dbText.Cmd, DataRowVersion.Current);
                RLNIdParam.Direction = ParameterDirection.Output;
                dbText.Parameters.Add(RLNIdParam);

                dbText.Parameters.Add(DB.UtworzParametr("ComplaintID", DbType.Int32, 4, ComplaintID, "", dbText.Cmd, DataRowVersion.Current));
                dbText.Parameters.Add(DB.UtworzParametr("eShopID", DbType.Int32, 4, branch.PicoID, "", dbText.Cmd, DataRowVersion.Current));

                dbText.ExecNonQuery();

                // A non-null value means at least one matching row was found.
                result = (RLNIdParam.Value == DBNull.Value) ? false : true;
            }
            return result;
        }

        /// <summary>
        /// Calls CDN.ESKLEP_AktualizujReklamacje with the identifying fields of the source order
        /// and the new complaint ID. order must hold the zan_* keys read below, as returned by
        /// GetOrder.
        /// </summary>
        private void UpdateComplaintForeignNumber(int id, Dictionary<string, object> order)
        {
            try
            {
                using (DBSp dbSp = new DBSp("CDN.ESKLEP_AktualizujReklamacje", 0))
                {
                    // Convert.ToInt32 throws if any of these order fields is DBNull or missing,
                    // and that failure is handled by the catch below.
                    dbSp.Parameters.Add(DB.UtworzParametr("@ZaN_GIDTyp", DbType.Int32, 4, Convert.ToInt32(order["zan_gidtyp"]), "", dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@ZaN_ZamTyp", DbType.Int32, 4, Convert.ToInt32(order["zan_zamtyp"]), "", dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@ZaN_Rodzaj", DbType.Int32, 4, Convert.ToInt32(order["zan_rodzaj"]), "", dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@ZaN_ZamNumer", DbType.Int32, 4, Convert.ToInt32(order["zan_zamnumer"]), "", dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@ZaN_ZamRok", DbType.Int32, 4, Convert.ToInt32(order["zan_zamrok"]), "", dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@ZaN_ZamSeria", DbType.String, 256, order["zan_zamseria"], "", dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@ZaN_ZamMiesiac", DbType.Int32, 4, Convert.ToInt32(order["zan_zammiesiac"]), "", dbSp.Cmd, DataRowVersion.Current));
                    dbSp.Parameters.Add(DB.UtworzParametr("@Id", DbType.Int32, 4, Convert.ToInt32(id), "", dbSp.Cmd, DataRowVersion.Current));

                    dbSp.ExecNonQuery();
                }
            }
            catch (Exception ex)
            {
                // ImportComplaint catches the rethrown exception and logs it again, so one failure
                // here produces two error entries.
                log.Add(SynchroLogStatus.Error, "Błąd podczas Dodawania Reklamacji " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Searches the dictionary nodes one by one and returns the first name that matches, or an
        /// empty string when none does.
        /// </summary>
        private string GetDefectDescription(int defectID, XmlNodeList complaintDict)
        {
            for (int i = 0; i < complaintDict.Count; i++)
            {
                XmlAttributeCollection atts = complaintDict[i].Attributes;
                // A node matches only when its RekSlownikID equals defectID and RekTypID is 2 and
                // RekJezykID is 1. A node without one of these attributes throws, and so does one
                // whose value is not an integer.
                if (int.Parse(atts["RekSlownikID"].Value) == defectID && int.Parse(atts["RekTypID"].Value) == 2 && int.Parse(atts["RekJezykID"].Value) == 1)
                {
                    return atts["RekNazwa"].Value;
                }
            }
            // An empty result makes @Przyczyna empty and leaves just the date and the message in
            // @Opis.
            return String.Empty;
        }

        #endregion
    }
}
