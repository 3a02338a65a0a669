/*
 * Wraps native compression, branch synchronization and log calls behind static methods, and turns
 * the external API's synchronization event list into XML that is shown in a tree dialog. Compress
 * and Uncompress work on byte arrays through buffer-length in/out parameters, while the file
 * methods return the native result codes. ClarionLogEvents walks the events by index and rebuilds
 * their nesting from each event's level. ShowSynchroLog parses such XML into a SynchroLog and
 * opens a form with it. CheckOfflineManagerLicence asks the API for the state of one licence.
 */
using System;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using cdn_api;
using System.Xml;
using System.Text;
using System.Runtime.InteropServices;

namespace Dalnerix.LORDAVEL.Offline.Utils
{
    public class Common
    {
        // Funkcje dekompresji/kompresji danych
        [DllImport("cdn_sys.dll", EntryPoint = "DekompresujWPamieci_Raw")]
        private static extern int
            DekompresujWPamieci_Raw(byte[] pDest, ref int pDestLen, byte[] pSrc, int lSrcLen);

        [DllImport("cdn_sys.dll", EntryPoint = "KompresujWPamieci_Raw")]
        private static extern int
            KompresujWPamieci_Raw(byte[] pDest, ref int pDestLen, byte[] pSrc, int lSrcLen);

        // Funkcji kompresji / dekompresji pliku ZIP
        [DllImport("cdn_sys.dll", EntryPoint = "KompresujPlik")]
        private static extern int KompresujPlik(string pSrc, string pDest);

        [DllImport("cdn_sys.dll", EntryPoint = "DekompresujPlik")]
        private static extern int DekompresujPlik(string pSrc, string pDest);

        // Synchronizacja oddziałów
        [DllImport("CDN_OFFL.dll", EntryPoint = "SynchroImportCli", CharSet = CharSet.Ansi)]
        private static extern void SynchroImportCli(int lPico);

        [DllImport("CDN_OFFL.dll", EntryPoint = "SynchroImportSrv", CharSet = CharSet.Ansi)]
        private static extern void SynchroImportSrv(int lPico);

        [DllImport("CDN_PICO.dll", EntryPoint = "SynchroOptima", CharSet = CharSet.Ansi)]
        private static extern void SynchroOptima(int lPico, int lOpcje);

        /// <summary>
        /// Allocates 1% plus 12 bytes over the input, e.g. 1000 input bytes give a 1022-byte
        /// buffer. It passes that capacity in, reads the written length back through the ref
        /// parameter, then trims the array to it.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            //Bufor wyjściowy powina być o 1% + 12byte
            //większy niż dane wejściowe

            byte[] dataCompressed = new byte[(int) (data.Length*1.01 + 12)];

            int dataCompressedLength = dataCompressed.Length;
            // Any nonzero native result becomes a generic exception, and no partial output is
            // returned.
            if (KompresujWPamieci_Raw(dataCompressed, ref dataCompressedLength,
                                      data, data.Length) != 0)
            {
                throw new Exception("Unknown error while compressing data");
            }

            Array.Resize(ref dataCompressed,dataCompressedLength);

            return dataCompressed;
        }

        /// <summary>
        /// The caller must know the exact uncompressed size, because it sets the buffer capacity.
        /// The returned array keeps that length whatever length the native call writes back.
        /// </summary>
        public static byte[] Uncompress(byte[] data, long uncompressedLength)
        {
            byte[] dataUncompressed = new byte[uncompressedLength];
            int dataUncompressedLength = (int) uncompressedLength;

            int result = DekompresujWPamieci_Raw(dataUncompressed, ref dataUncompressedLength, data, data.Length);
            // A result of -5 means uncompressedLength was below the real size. Every other nonzero
            // result gets a generic message.
            if (result == -5)
            {
                throw new Exception("Buffer is too small");
            }

            if (result != 0)
            {
                throw new Exception("Unknown error while compressing data");
            }

            return dataUncompressed;
        }

        public static Int32 CompressFile(string srcFileName, string destFileName)
        {
            return KompresujPlik(srcFileName, destFileName);
        }

        /// <summary>
        /// Rozpakowuje plik ZIP
        /// </summary>
        /// <param name="srcFileName"></param>
        /// <param name="destFileName"></param>
        /// <returns>Zwraca rozmiar spakowanego pliku</returns>
        public static Int32 UnCompressFile(string srcFileName, string destFileName)
        {
            // jeżeli uda sie rozpakować plik to zwraca >0
            Int32 result = DekompresujPlik(srcFileName, destFileName);
            // Zero from the native call means the file could not be unpacked. Any other value is
            // passed back to the caller.
            if(result==0)
            {
                throw new Exception("Nie można rozpakować pliku " + srcFileName);
            }
            return result;
        }

        /// <summary>
        /// Synchronizacja Import Server z oddziałem.
        /// </summary>
        public static void ClarionImportSrv(int branchId)
        {
            SynchroImportSrv(branchId);
        }

        /// <summary>
        /// Syncroznizacja z Import Client z serwerem 
        /// </summary>
        public static void ClarionImportCli(int branchId)
        {
            SynchroImportCli(branchId);
        }

        /// <summary>
        /// Synchronizacja Optima z oddziałem 
        /// </summary>
        public static void SynchroOptimaBranch(int branchId, int optionMask, string fileName)
        {
            SynchroOptima(branchId, optionMask);
        }

        /// <summary>
        /// Zwraca listę zdarzeń synchronizacji w wersji elektronicznej
        /// </summary>
        public static string ClarionLogEvents()
        {
            XLIloscInfo_20230 iloscInfo =
                new XLIloscInfo_20230();
            XLZdarzenieInfo_20230 eventInfo =
                new XLZdarzenieInfo_20230();

            StringBuilder sBuilder = new StringBuilder();
            XmlWriterSettings xmlsettings = new XmlWriterSettings();

            xmlsettings.Encoding = Encoding.UTF8;
            xmlsettings.OmitXmlDeclaration = true;
            xmlsettings.ConformanceLevel = ConformanceLevel.Auto;
            xmlsettings.Indent = true;
            xmlsettings.IndentChars = "\t";

            // ConformanceLevel.Auto lets the writer emit several top-level ACTION elements, so the
            // result may be an XML fragment rather than a single-rooted document.
            XmlWriter writer = XmlWriter.Create(sBuilder, xmlsettings);

            int apiVer = 21;

            iloscInfo.Wersja = apiVer;
            cdn_api.cdn_api.XLPobierzIloscZdarzen(iloscInfo);

            // Events are fetched by 1-based index up to this count. A count of zero skips the
            // loop, and the method returns an empty string.
            int lIlosc = iloscInfo.IloscZdarzen;
            int lastPoziom = 0;
            
            // gdy logowanie zakonczono bledem XL_NOLOGIN wyswietlone zostana bledy 
            // z ostatniej synchronizacji - zmienna ponizej sluzy do przewijania do ostatniej "sesji"
            int logErrorLine = 0;

            for (int i = 1; i <= lIlosc; i++)
            {
                eventInfo.Wersja = apiVer;
                cdn_api.cdn_api.XLPobierzZdarzenie(i, eventInfo);

                // The stored status is shifted down by 2 before it is written. A raw value of 1
                // becomes -1, which the check below treats as the start of a new session.
                int status = eventInfo.Status - 2;
                Int32 time = eventInfo.TSWpisu;
                // TSWpisu is taken as a count of seconds from the base date given here, so 86400
                // lands exactly one day after it.
                DateTime timeDateTime = (new DateTime(1990, 1, 1)).AddSeconds(time); 
                string opis = eventInfo.sOpis.Trim();

                // Nesting is rebuilt from levels. When the new event is at the same or a shallower
                // level than the previous one, last - new + 1 elements are closed. For levels 0,
                // 1, 2 then 1, the fourth event closes the level-2 and level-1 elements and opens
                // a level-1 sibling under the level-0 element. Because of the lastPoziom > 0
                // guard, nothing is closed after a level-0 event.
                if (lastPoziom > 0 && lastPoziom - eventInfo.Poziom >= 0)
                {
                        for (int j = 0; j <= lastPoziom - eventInfo.Poziom; j++)
                    {
                        writer.WriteEndElement();
                    }
                }
                // jeszcze jednan obsluga bledu logowania - jesli licencja na mobile jest bledna to tworzony jest nowy
                // dokument i wypelniany jest ostatnim logowaniem
                if (i > 1 && status == -1)
                {
                    // Everything written so far is dropped: a new builder and writer start over,
                    // so the result holds only this event and those after it.
                    sBuilder = new StringBuilder();
                    writer.Close();
                    writer = XmlWriter.Create(sBuilder, xmlsettings);

                    // This event's level becomes the lower bound of the closing loop at the last
                    // event, so that loop counts only elements opened since the restart.
                    logErrorLine = eventInfo.Poziom;
                    lastPoziom = 0;
                }

                writer.WriteStartElement("ACTION");
                writer.WriteAttributeString("Description", opis);
                writer.WriteAttributeString("Status", status.ToString());
                writer.WriteAttributeString("Date", timeDateTime.ToString());

                // At the last event, elements are closed from logErrorLine up to its level, e.g.
                // logErrorLine 0 and level 2 close three. Close below also ends any element that
                // is still open.
                if (i == lIlosc && eventInfo.Poziom > 0)
                {
                    for (int j = logErrorLine; j <= eventInfo.Poziom; j++)
                    {
                        writer.WriteEndElement();
                    }
                }
                lastPoziom = eventInfo.Poziom;
            }

            writer.Close();
            return sBuilder.ToString();          
        }

          /// <summary>
        /// Okno dialogowe z dziennikiem synchronizacji
        /// </summary>
        /// <param name="xmlLog">Dziennik zdarzen</param>
        public static void ShowSynchroLog(string xmlLog)
        {
            SynchroLog synchroLog = new SynchroLog();

            XmlDocument  doc = new XmlDocument();
            // xmlLog must parse as one document with a single root element. That root becomes the
            // log, and the form is shown non-modally, so this method returns at once.
            doc.LoadXml(xmlLog);
            synchroLog.Log = doc.DocumentElement;

            EventTreeViewForm eventTreeViewForm = new EventTreeViewForm(synchroLog);

            eventTreeViewForm.Show();
        }

        /// <summary>
        /// Sprawdzenie licencji na Offline Manager
        /// </summary>
        /// <returns>Czy licencja wazna</returns>
        public static bool CheckOfflineManagerLicence()
        {
            bool licenceCheck = false;
            XLLicencjaInfo_20230 licenceInfo = new XLLicencjaInfo_20230();

            licenceInfo.Wersja = 25;
            licenceInfo.Licencja = 13; // 13 - Offline Manager

            // The licence counts as valid only when the call itself returns 0 and the reported
            // state is 1. Any other state, or a failing call, yields false.
            if (cdn_api.cdn_api.XLSprawdzLicencje(licenceInfo) == 0 && licenceInfo.Stan == 1)
            {
                licenceCheck = true;
            }

            return licenceCheck;
        }
    }
}
