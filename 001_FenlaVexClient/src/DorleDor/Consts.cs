/*
 * Holds the shared string constants for the export client: identifier-like names used with the XML
 * data and field lookups, progress texts for the numbered send steps, and the Polish texts shown
 * to users in dialogs. Every member is a public static readonly string, so values are read at run
 * time rather than inlined into callers as const values would be. Editing one here therefore takes
 * effect in other assemblies without recompiling them. Nothing in the class computes or checks
 * anything.
 */
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using System;

namespace DorleDor
{
    /// <summary>
    /// [Serializable] covers instance state only; static fields are never serialized, and the class
    /// has no instance fields, so a serialized Consts carries no data.
    /// </summary>
    [Serializable]
    public class Consts
    {
        //Stałe dla XMLData
        public static readonly string ExportingTable = "ExportingTable";
        public static readonly string ExportInForm = "_EksportowanyFormularz";
        public static readonly string LinkedField = "LinkedField";
        public static readonly string SqlCommandParameters = "SqlCommandParameters";

        //Stałe emsajów
        public static readonly string SendingBaseData = "Wysyłanie danych bazowych ...";
        public static readonly string PreparingData = "Przygotowuję dane do wysłania ...";
        public static readonly string SendingData = "Proces wysyłania danych do serwera ...";
        public static readonly string InDepthOperation = "1. Wykonuję operacje w bazie XL";
        public static readonly string SendingAdditionalData = "2. Wysyłam informacje na serwer Dalnerix CDN";
        public static readonly string BinarysDataExportLog = "Sprawdzanie i eksport danych binarnych ...";
        public static readonly string ArticlesDataExportLog = "Sprawdzanie i eksport danych artykułów ...";
        public static readonly string MessageDataExportLog = "Sprawdzanie i eksport informacji o sklepie .";
        public static readonly string XMLDataExportLog = "Sprawdzanie i eksport danych ...";

        public static readonly string AttributeEnum = "AttributeEnum";
        public static readonly string Okres = "_Okres";
        public static readonly string ArticleDateAdd = "TwR_DataDod";
        public static readonly string ArticleTime3 = "TwR_Czas3";
        public static readonly string ArticleDateMod = "TwR_DataMod";
        public static readonly string ArticleTime6 = "TwR_Czas6";
        public static readonly string ArticleToChange = "_EksportowanyArtyku";
        public static readonly string CodesToChange = "_EksportowaneKody";
        public static readonly string DateTo = "_DataDo";

        public static readonly string DefinirionOfASystem = "Definicje obsługi systemu sprzedaży";
        public static readonly string CancelNoteOnLink = "Oznacz wszystkie artykuły na zamówieniach Dalnerix CDN jako nie wysłane na serwer";
        /// <summary>
        /// Line breaks here are \n\r pairs, while the later dialog texts use \r\n; the order of the
        /// two characters is part of the value.
        /// </summary>
        public static readonly string CancelNoteSesion = "Oznaczenie zakończone.\n\r\n\r" +
              "Jeżeli podczas procedury oznaczenia wystąpił błąd aplikacji,\n\rzalecamy ponowne uruchomienie procedury.";
        /// <summary>
        /// The 1024 kB figure lives only inside this text and the class holds no numeric limit, so
        /// if the limit applied to files changes, this message must be edited by hand.
        /// </summary>
        public static readonly string File1MBMax = "Wybrany plik zawiera więcej niż 1024kB danych. W wizytówce maksymalna wielkość pliku wynosi 1024kB.";

        public static readonly string AddAgency = "Proszę zakończyć proces wysyłania danych w sklepie wszystko.pl oraz uzyskać PIN. Następnie z odpowiedniego punktu menu dokończyć założenie wizytówki w CDN OPT!MA.";
        public static readonly string ChangeAgency = "Proszę zakończyć proces wysyłania danych do nowego systemu. Po zakończeniu proszę wykonać ponowną synchronizację kat. artykułów, asortymentów oraz formularza";
        public static readonly string AddAgencyEnd = "Teraz proszę wysłać wizytówkę z odpowiedniego punktu menu CDN OPT!MA, wpisując wygenerowany w serwisie Pin";
        /// <summary>
        /// FromOrderOpt and FromStwObOpt share the two-stage explanation and differ only in the
        /// final warning, which points to the order tab in one and to the sales editor in the
        /// other; the 2 variants keep just that warning.
        /// </summary>
        public static readonly string FromOrderOpt = "Operacja zakończona.\r\n\r\n" +
                "Proces składa się z 2 etapów:\r\n" +
                "1. pierwszy dla systemu OPT!MA, drugi na serwerze Example S.A.\r\n" +
                "2. pierwszy dla systemu wszystko.pl, drugi na serwerze wszystko.pl\r\n\r\n" +
                "UWAGA: W zakładce konkretnego zamówienia informacja o synchronizacji powinna być widoczna.";
        public static readonly string FromStwObOpt = "Operacja zakończona.\r\n\r\n" +
                "Proces składa się z 2 etapów:\r\n" +
                "1. pierwszy dla systemu OPT!MA, drugi na serwerze Example S.A.\r\n" +
                "2. pierwszy dla systemu wszystko.pl, drugi na serwerze wszystko.pl\r\n\r\n" +
                "UWAGA: W edytorze sprzedaży informacja o synchronizacji powinna być widoczna.";
        public static readonly string FromOrderOpt2 = "Operacja zakończona.\r\n\r\n" +
                "UWAGA: W zakładce konkretnego zamówienia informacja o synchronizacji powinna być widoczna.";
        public static readonly string FromStwObOpt2 = "Operacja zakończona.\r\n\r\n" +
                "UWAGA: W edytorze sprzedaży informacja o synchronizacji powinna być widoczna.";
        /// <summary>
        /// FromOrderCDN and FromStwObCDN hold identical text in separate fields, so each must be
        /// edited on its own.
        /// </summary>
        public static readonly string FromOrderCDN = "Operacja zakończona.\r\n\r\n" +
              "Operację można powtórzyć, ale nie jest to konieczne.";
        public static readonly string FromStwObCDN = "Operacja zakończona.\r\n\r\n" +
              "Operację można powtórzyć, ale nie jest to konieczne.";

        /// <summary>
        /// CloseGaleriaPanel and Galeria24ClosePanel are identical strings held in two fields;
        /// changing one leaves the other as it was.
        /// </summary>
        public static readonly string CloseGaleriaPanel = "Jeżeli przed wykonaniem wszystkich operacji wystąpił błąd, zalecamy ponowne sprawdzenie wymaganych parametrów. \r\nPrzeczytaj również instrukcję na https://support.example/v1.0/Public/Article/256850 w celu uniknięcia problemów z uprawnieniami użytkownika lub certyfikacją.\r\n\r\nW przypadku wystąpienia problemów z wykonaniem operacji prosimy o wykonanie pomocy w plikach log Dalnerix ERPXL, a następnie kontakt.\r\n\r\nDziękujemy i zapraszamy ponownie do korzystania z wszystko.pl";
        public static readonly string Galeria24ClosePanel = "Jeżeli przed wykonaniem wszystkich operacji wystąpił błąd, zalecamy ponowne sprawdzenie wymaganych parametrów. \r\nPrzeczytaj również instrukcję na https://support.example/v1.0/Public/Article/256850 w celu uniknięcia problemów z uprawnieniami użytkownika lub certyfikacją.\r\n\r\nW przypadku wystąpienia problemów z wykonaniem operacji prosimy o wykonanie pomocy w plikach log Dalnerix ERPXL, a następnie kontakt.\r\n\r\nDziękujemy i zapraszamy ponownie do korzystania z wszystko.pl";
        /// <summary>
        /// ClosePanel and ClosePanelXLOnly differ only in the log request: ClosePanel asks for logs
        /// from two components, ClosePanelXLOnly from one.
        /// </summary>
        public static readonly string ClosePanel = "Jeżeli przed wykonaniem wszystkich operacji wystąpił błąd, zalecamy ponowne sprawdzenie wymaganych parametrów.\r\n\r\n" +
                "W przypadku wystąpienia problemów z wykonaniem operacji prosimy o wykonanie pomocy w plikach log Dalnerix ERPXL oraz Dalnerix XML Gate, a następnie kontakt z numerami referencyjnymi oraz wykonanymi operacjami.";
        public static readonly string ClosePanelXLOnly = "Jeżeli przed wykonaniem wszystkich operacji wystąpił błąd, zalecamy ponowne sprawdzenie wymaganych parametrów.\r\n\r\n" +
                "W przypadku wystąpienia problemów z wykonaniem operacji prosimy o wykonanie pomocy w plikach log Dalnerix ERPXL, a następnie kontakt z numerami referencyjnymi oraz wykonanymi operacjami.";
    }
}
