/*
 * Turns consent records read from XML into ZgodaInfo objects and stores their PDF attachments in
 * the database. WypelnijZgodeZXMLa reads a consent's header attributes, then sends each child list
 * element to the filler for translations, channels or attachments. Each filler walks its items
 * with ReadToDescendant and ReadToNextSibling and adds them through a helper that drops any item
 * whose data fails to parse. After collecting attachments, the attachment filler writes them out
 * as parent and child binary records linked to a group created by a stored procedure. The
 * person-consent variant parses its inner XML with a separate reader, and WypelnijOsobeZXMLa maps
 * one node onto a person field.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Dalnerix.LORDAVEL.Offline.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public partial class SynchroEShopBranch
    {
        private void WypelnijZgodeZXMLa(XmlTextReader xmlReader, ZgodaInfo Zgoda)
        {
            string sTmp = "";

            sTmp = xmlReader.GetAttribute("ID");
            // A missing ID gives Guid.Empty, but a malformed one makes the Guid constructor throw,
            // and nothing here catches it.
            Zgoda.ID = (sTmp == null ? Guid.Empty : new Guid(sTmp));

            sTmp = xmlReader.GetAttribute("VerID");
            Zgoda.VerID = (sTmp == null ? Guid.Empty : new Guid(sTmp));

            // Each TryParse leaves the target at its default on failure, so a missing Kategoria or
            // Stan becomes 0.
            Int16.TryParse(xmlReader.GetAttribute("Kategoria"), out Zgoda.Kategoria);
            // The start date comes from DataOd, and falls back to the Data attribute when DataOd
            // is absent or unparsable.
            if (!DateTime.TryParse(xmlReader.GetAttribute("DataOd"), out Zgoda.DataOd))
                DateTime.TryParse(xmlReader.GetAttribute("Data"), out Zgoda.DataOd);
            Zgoda.IP = xmlReader.GetAttribute("IP");
            byte.TryParse(xmlReader.GetAttribute("Stan"), out Zgoda.Stan);

            // The loop keeps reading until the reader is exhausted rather than stopping at the
            // consent's end tag, so it consumes everything that follows in the stream.
            while (xmlReader.Read())
            {
                // The match is on the node name alone, so end tags with these names reach the
                // fillers as well.
                switch (xmlReader.Name)
                {
                    case "ZGDJI":
                        WypelnijTlumaczeniaZgodZXMLa(xmlReader, Zgoda);
                        break;
                    case "ZGDKI":
                        WypelnijKanalyZgodZXMLa(xmlReader, Zgoda);
                        break;
                    case "ZDPJI":
                        WypelnijZalacznikiZgodZXMLa(xmlReader, Zgoda);
                        break;
                }
            }            
        }

        // j.w. Zgody dla osób
        private void WypelnijZgodeOsobyZXMLa(XmlTextReader xmlReader, ZgodaInfo Zgoda)
        {
            string sTmp = "";

            sTmp = xmlReader.GetAttribute("ID");
            Zgoda.ID = (sTmp == null ? Guid.Empty : new Guid(sTmp));

            sTmp = xmlReader.GetAttribute("VerID");
            Zgoda.VerID = (sTmp == null ? Guid.Empty : new Guid(sTmp));

            // Unlike the general consent, the date is taken only from Data, and Kategoria is not
            // read.
            DateTime.TryParse(xmlReader.GetAttribute("Data"), out Zgoda.DataOd);
            Zgoda.IP = xmlReader.GetAttribute("IP");
            byte.TryParse(xmlReader.GetAttribute("Stan"), out Zgoda.Stan);

            //załączniki:

            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
            // ReadSubtree limits reading to the current ZGD element, and Read moves onto its start
            // tag so that ReadInnerXml returns only its content, which is then parsed as a
            // fragment.
            XmlReader rXml = xmlReader.ReadSubtree();
            rXml.Read();
            // <ZGD ...>
            XmlTextReader rXmlText = new XmlTextReader(rXml.ReadInnerXml(), XmlNodeType.Element, context);
            // Stops when CzyKoniecWezlaZGD returns true or when the fragment has no more nodes.
            while (!CzyKoniecWezlaZGD(rXmlText))
            {
                if (!rXmlText.Read())
                    break;
                if (rXmlText.Name.Equals("ZDPI") && rXmlText.ReadToDescendant("ZDP"))
                    do
                        DodajZalacznikDoZgody(rXmlText, Zgoda, false);
                    while (rXmlText.ReadToNextSibling("ZDP"));
            }
            // Closing the subtree reader moves the outer reader onto the subtree's end element, so
            // the caller continues after this consent.
            rXml.Close();
        }

        private static void WypelnijKanalyZgodZXMLa(XmlTextReader xmlReader, ZgodaInfo Zgoda)
        {
            // Called while positioned on ZGDKI, so only its ZGDK descendants are visited.
            if (xmlReader.ReadToDescendant("ZGDK"))
                do
                    DodajKanalDoZgody(xmlReader, Zgoda);
                while (xmlReader.ReadToNextSibling("ZGDK"));
        }
        private static void DodajKanalDoZgody(XmlTextReader xmlReader, ZgodaInfo Zgoda)
        {
            try
            {
                ZgodaKanaly ZgodaKanal = new ZgodaKanaly();
                // A missing or malformed ID throws here, and the empty catch skips that channel
                // only.
                ZgodaKanal.ID = new Guid(xmlReader.GetAttribute("ID"));
                Zgoda.Kanaly.Add(ZgodaKanal);
            }
            catch
            {
            }
        }

        private void WypelnijZalacznikiZgodZXMLa(XmlTextReader xmlReader, ZgodaInfo Zgoda)
        {
            if (xmlReader.ReadToDescendant("ZDPJ"))
                do
                {
                    DodajZalacznikDoZgody(xmlReader, Zgoda, true);
                    // After the parent ZDPJ is added, this scans its content up to the ZDPJ end
                    // tag and adds each ZDPA inside ZDPAI as a child attachment.
                    while ((xmlReader.Read()) && (!CzyKoniecWezlaZDPJ(xmlReader)))
                    {
                        if (xmlReader.Name.Equals("ZDPAI") && xmlReader.ReadToDescendant("ZDPA"))
                            do
                                DodajZalacznikDoZgody(xmlReader, Zgoda, false);
                            while (xmlReader.ReadToNextSibling("ZDPA"));

                    }
                }
                while (xmlReader.ReadToNextSibling("ZDPJ"));

            int DBG_ID_Rodzica = 0;
            int DBG_ID = 0;
            int GrpGID = 0;
            // Goes over every attachment in the list, including any added before this call, and
            // PdfBase64 must be valid Base64 because the conversion is not guarded.
            foreach (ZgodaZalaczniki Zalacznik in Zgoda.Zalaczniki)
            {
                byte[] bData = System.Convert.FromBase64String(Zalacznik.PdfBase64);
                string sDane = Encoding.Default.GetString(bData);
                // Order matters: a child is linked to the most recent parent before it. For
                // example, with the list [P1, C1, C2, P2, C3], C1 and C2 get P1's ID and group,
                // and C3 gets P2's. A child that comes before any parent gets parent 0 and group
                // 0.
                if (Zalacznik.CzyRodzic)
                {
                    DBG_ID_Rodzica = DaneBinarneWstawC(0, 0, SynchroEShopBranch.XLPdfTypeID, Zalacznik.Nazwa, "PDF", sDane);
                    DBG_ID = DBG_ID_Rodzica;
                    GrpGID = DodajGrupeTrescZgody(Zgoda.VerID.ToString());
                }
                else
                {
                    DBG_ID = DaneBinarneWstawC(XL_TYP_DANEBINARNE, DBG_ID_Rodzica, SynchroEShopBranch.XLPdfTypeID, Zalacznik.NazwaPliku, "PDF", sDane);
                }
                this.SetDabGrp(DBG_ID, GrpGID);
            }
        }

        private int DodajGrupeTrescZgody(string VerID)
        {
            int id = 0;
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                // Each call opens its own connection. The procedure returns the group ID through
                // the @DBG_ID output parameter.
                SqlCommand cmd = new SqlCommand("EXEC CDN.ESKLEP_ImportujGrupyDabDlaZgody @DBG_ID OUTPUT,@VerID,@ESklepID", conn);
                cmd.Parameters.Add("@VerID", System.Data.SqlDbType.VarChar).Value = VerID;
                cmd.Parameters.Add("@ESklepID", System.Data.SqlDbType.Int).Value = (this.branch as Branch).PicoID;
                SqlParameter pReturnParam = cmd.Parameters.Add("@DBG_ID", System.Data.SqlDbType.Int);
                pReturnParam.Direction = System.Data.ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                // A NULL output maps to group 0.
                id = DBNull.Value.Equals(pReturnParam.Value) ? 0 : System.Convert.ToInt32(pReturnParam.Value);
            }
            return id;
        }

        private static bool CzyKoniecWezlaZDPJ(XmlTextReader xmlReader)
        {
            // Returns true only on the ZDPJ end tag. A ZDPJ start tag returns false, so the scan
            // in the caller does not stop at the next parent.
            if (xmlReader.Name.Equals("ZDPJ"))
                return (xmlReader.NodeType.Equals(XmlNodeType.EndElement)).Equals(true);
            else
                return false;
        }

        private static void DodajZalacznikDoZgody(XmlTextReader xmlReader, ZgodaInfo Zgoda, bool _CzyRodzic)
        {
            ZgodaZalaczniki Zalacznik = null;
            try
            {
                // Nazwa falls back to PdfNazwa when absent, while NazwaPliku always uses PdfNazwa.
                // A malformed VerID throws, and the catch drops the whole attachment.
                Zalacznik = new ZgodaZalaczniki
                {
                    Nazwa = (xmlReader.GetAttribute("Nazwa") == null ? xmlReader.GetAttribute("PdfNazwa") : xmlReader.GetAttribute("Nazwa")),
                    NazwaPliku = xmlReader.GetAttribute("PdfNazwa"),
                    PdfBase64 = xmlReader.GetAttribute("Pdf"),
                    CzyRodzic = _CzyRodzic,
                    VerID = (xmlReader.GetAttribute("VerID") == null ? Guid.Empty : new Guid(xmlReader.GetAttribute("VerID")))
                };
                Zgoda.Zalaczniki.Add(Zalacznik);
       }
            catch
            {
            }
        }

        private static void WypelnijTlumaczeniaZgodZXMLa(XmlTextReader xmlReader, ZgodaInfo Zgoda)
        {
            if (xmlReader.ReadToDescendant("ZGDJ"))
                do
                    DodajTlumaczenieDoZgody(xmlReader, Zgoda);
                while (xmlReader.ReadToNextSibling("ZGDJ"));            
        }
        private static void DodajTlumaczenieDoZgody(XmlTextReader xmlReader, ZgodaInfo Zgoda)
        {
            try
            {
                ZgodaTlumaczenia ZgodaTlumaczenie = new ZgodaTlumaczenia();
                ZgodaTlumaczenie.Nazwa = xmlReader.GetAttribute("Nazwa");
                ZgodaTlumaczenie.Tresc = xmlReader.GetAttribute("Tresc");
                // A missing or non-numeric JezykID throws in Int32.Parse, so that translation is
                // skipped.
                ZgodaTlumaczenie.JezykID = Int32.Parse(xmlReader.GetAttribute("JezykID"));
                Zgoda.Tlumaczenia.Add(ZgodaTlumaczenie);
            }
            catch
            {
            }
        }

        private static void WypelnijOsobeZXMLa(XmlTextReader xmlReader, OsobaInfo Osoba)
        {
            // Uses the Name and Value of the current node, so the caller must position the reader
            // on a node that carries the field value. Names not listed here are ignored.
            switch (xmlReader.Name)
            {
                case "LoginGIDNumer":
                    // Convert.ToInt32 gives 0 for a null value, but non-numeric text throws and is
                    // not caught here.
                    Osoba.LoginGIDNumer = System.Convert.ToInt32(xmlReader.Value);
                    break;
                case "LoginID":
                    Osoba.LoginID = System.Convert.ToInt32(xmlReader.Value);
                    break;
                case "LoginImie":
                    Osoba.Imie = xmlReader.Value;
                    break;
                case "LoginNaz":
                    Osoba.Nazwisko = xmlReader.Value;
                    break;
                case "LoginTel":
                    Osoba.Telefon = xmlReader.Value;
                    break;
                case "LoginEmail":
                    Osoba.eMail = xmlReader.Value;
                    break;
                case "LoginAdmin":
                    Osoba.LoginAdmin = System.Convert.ToByte(xmlReader.Value);
                    break;
            }
        }
    }
}
