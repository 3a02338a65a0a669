/*
 * Exposes a branch's XML synchronization import and export to COM callers through IXLSynchro; the
 * class publishes no interface of its own. Both methods first normalise the connection string and
 * store it in the static DB settings that the data-access calls share. Each method then starts a
 * new synchronization log or joins the caller's log, loads the branch and dispatches on its type
 * to a type-specific exporter or importer. Failures are caught and written to the log, and the
 * caller gets an integer status rather than an exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Dalnerix.LORDAVEL.Offline.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.Synchro;
using Dalnerix.LORDAVEL.Offline.Utils;
using System.Text.RegularExpressions;

[assembly: AssemblyVersion("2022.1.0.0")]

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    #region IXLSynchro

    public interface IXLSynchro
    {
        int ImportXml(string connString, int sessionId, int branchId, int synchroMode, string fileName, int logId);
        int ExportXml(string connString, int branchId, int expOptionMask, int synchroMode, int logId);
    }
    #endregion IXLSynchro

    #region XLSynchro

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("9EF7F05F-A0AC-4C71-8F52-1DCFE798E64C")]
    [ProgId("CDN.XLSynchro.2023.0")]
    public class XLSynchro : IXLSynchro
    {
        /// <summary>
        /// Only EShop, Altum and iMall24 branches are exported; for any other branch type status
        /// stays 0. The log is stopped in finally whether this call started it or was given it.
        /// </summary>
        public int ExportXml(string connString, int branchId, int expOptionMask, int synchroMode, int logId)
        {
            Int32 status = 0;
            SynchroLogBuilder _synchroLog = new SynchroLogBuilder(branchId, (SynchroMode)synchroMode);

            connString = UsunKlamryZHasla(connString);
            DB.ConnectionString = connString;
            // The OLEDB string is the same normalised string with the driver and provider
            // prepended, e.g. "SERVER=s;..." becomes "DRIVER={SQL
            // Server};Provider=SQLOLEDB;SERVER=s;...".
            DB.ConnectionStringOLEDB = connString.Insert(0, "DRIVER={SQL Server};Provider=SQLOLEDB;");
            // A logId of 0 means no log exists yet, so a new one is started and its id is used;
            // otherwise entries go to the caller's log.
            if(logId == 0)
            {
                logId = _synchroLog.Start();
            }
            else
            {
                _synchroLog.LogId = logId;
            }
            
            try
            {
                Branch branch = BranchDA.SelectBranch(branchId);
                // The branch-specific objects below are loaded separately, so the log id is copied
                // onto each of them by hand.
                branch.LogId = logId;
                
                switch (branch.BranchType)
                {
                    case BranchType.EShop:
                        EShopBranch eShopBranch = BranchDA.SelectEShopBranch(branchId);
                        eShopBranch.LogId = branch.LogId;

                        SynchroBranch synchroEShopBranch = new SynchroBranch(eShopBranch);
                        status = synchroEShopBranch.ExportEShopFile((SynchroMode)synchroMode, expOptionMask);
                        break;

                    case BranchType.Altum:
                        AltumBranch altumBranch = BranchDA.SelectAltumBranch(branchId);
                        altumBranch.LogId = branch.LogId;
                        SynchroBranch synchroAltumBranch = new SynchroBranch(altumBranch);
                        status = synchroAltumBranch.ExportAltumFile((SynchroMode)synchroMode, expOptionMask);
                        break;

                    case BranchType.iMall24:
                        IMall24Branch iMall24Branch = BranchDA.SelectIMall24Branch(branchId);
                        iMall24Branch.LogId = branch.LogId;
                        SynchroBranch synchroIMall24Branch = new SynchroBranch(iMall24Branch);
                        status = synchroIMall24Branch.ExportIMall24File((SynchroMode)synchroMode, expOptionMask);
                        break;
                }
            }
            catch (Exception ex)
            {
                _synchroLog.Add(SynchroLogStatus.Error, ex.Message);
            }
            finally
            {
                _synchroLog.Stop();
            }

            return status;
        }

        /// <summary>
        /// Returns the importer's status, -1 when the input file is missing or any exception is
        /// caught, and 0 for branch types that are not handled.
        /// </summary>
        public int ImportXml(string connString, int sessionId, int branchId, int synchroMode, string fileName, int logId)
        {
            Int32 status = 0;
            // -1 marks "no successful XL login"; the catch block logs out only when this became 0.
            Int32 statusLogin = -1;
            // Set when this call starts the log for an import that does not stop it itself (the
            // EShop and iMall24 imports do); the log is then stopped before returning.
            bool stopLog = false;

            connString = UsunKlamryZHasla(connString);

            SynchroLogBuilder _synchroLog = new SynchroLogBuilder(branchId, (SynchroMode)synchroMode);
            DB.ConnectionString = connString;

            Login login = new Login(sessionId, connString);
            // The branch type is read here, before the try, so a failure in this lookup is not
            // caught or logged by this method.
            if (BranchDA.CheckBranchType(branchId) == BranchType.Altum || BranchDA.CheckBranchType(branchId) == BranchType.MobileSales)
            {
                login.PlikLog = "";
            }
            
            try
            {
                Branch branch = BranchDA.SelectBranch(branchId);
                // Only EShop and iMall24 imports log in to XL. Their OLEDB string comes from the
                // login, whereas ExportXml builds it from the connection string.
                if (branch.BranchType == BranchType.EShop || branch.BranchType == BranchType.iMall24)
                {
                    statusLogin = login.XLLogin();
                    if (statusLogin != 0)
                        throw new Exception("Błąd logowania");
                    DB.ConnectionStringOLEDB = login.ConnectionStringOLEDB;
                }
                
                if (logId == 0)
                {
                    logId = _synchroLog.Start();
                    stopLog = branch.BranchType != BranchType.EShop && branch.BranchType != BranchType.iMall24;
                }
                else
                {
                    _synchroLog.LogId = logId;
                }
                
                branch.LogId = logId;
                // This is a plain if, so an EShop branch still runs through the chain below, where
                // none of the conditions match it.
                if (branch.BranchType == BranchType.EShop)
                {
                    EShopBranch eShopBranch = BranchDA.SelectEShopBranch(branchId);
                    eShopBranch.LogId = branch.LogId;
                    
                    eShopBranch.FILL_TABLEIMALL_XL_MAPPING(eShopBranch.PicoID);
                    
                    SynchroEShopBranch synchroEShopBranch = new SynchroEShopBranch(eShopBranch, (SynchroMode)synchroMode)
                    {
                        ConnectionString = login.ConnectionString,
                        SessionID = login.SessionID
                    };
                    status = synchroEShopBranch.ImportXml();
                    
                    
                }
                
                
                if (branch.BranchType == BranchType.iMall24)
                {
                    IMall24Branch iMall24Branch = BranchDA.SelectIMall24Branch(branchId);
                    iMall24Branch.LogId = branch.LogId;


                    // Cuts the stored string down to the part before ";Application Name", starting
                    // after the first ";SERVER". For example "A=1;SERVER=s;DATABASE=d;Application
                    // Name=x" becomes "SERVER=s;DATABASE=d". With no ";Application Name", IndexOf
                    // returns -1 and Substring throws, which the catch logs as an error. With no
                    // ";SERVER", the offset is 0 and the prefix is kept. The shortened string
                    // stays in the static DB settings after this call.
                    int pos = DB.ConnectionString.IndexOf(";Application Name");
                    string test1 = DB.ConnectionString.Substring(0, pos);
                    test1 = test1.Substring(test1.IndexOf(";SERVER") + 1);
                    DB.ConnectionString = test1;
                    
                    iMall24Branch.FILL_TABLEIMALL_XL_MAPPING(iMall24Branch.PicoID);
                    // The log builder is handed to the importer, which stops the log itself.
                    SynchroIMall24Branch synchroIMall24Branch = new SynchroIMall24Branch(iMall24Branch, (SynchroMode)synchroMode, _synchroLog, login.ConnectionString)
                    {
                        SessionID = login.SessionID
                    };
                    status = synchroIMall24Branch.ImportXml();
                }
                else if (branch.BranchType == BranchType.Altum)
                {
                    AltumBranch altumBranch = BranchDA.SelectAltumBranch(branchId);
                    String xmlFile = fileName;
                    // The temporary names are derived from the branch's default output file name;
                    // only the first part produced by the split is imported.
                    String xmlTmpFile1 = altumBranch.DefaultOutputFileName + ".xml_temp1";
                    String xmlTmpFile2 = altumBranch.DefaultOutputFileName + ".xml_temp2";

                    FileInfo fileInfo = new FileInfo(fileName);
                    // A missing file sets -1 without throwing, so the method carries on and the
                    // logout step after the branch handling still runs.
                    if (!fileInfo.Exists)
                    {
                        _synchroLog.Add(SynchroLogStatus.Error, "Nie znaleziono pliku " + fileName);
                        status = -1;
                    }
                    else
                    {
                        // The extension test is case-sensitive; any other extension, including
                        // ".XLO", is read directly as XML.
                        if (fileInfo.Extension == ".xlo")
                        {
                            xmlFile = altumBranch.DefaultOutputFileName + ".xml";
                            Common.UnCompressFile(fileName, xmlFile);
                        }
                        try
                        {
                            // Altum uses the retail variant of the split, and MobileSales uses
                            // SplitXmlSynchroFile.
                            SynchroFile.SplitXmlSynchroFileRetail(xmlFile, xmlTmpFile1, xmlTmpFile2);
                            String xml_data = File.ReadAllText(xmlTmpFile1, Encoding.UTF8);
                            // The whole first part is read into memory as UTF-8 and passed as one
                            // string, together with the branch's PicoID and log id, to the
                            // server-side import.
                            status = SynchroFileDA.SQLImportXmlSrv(branch.PicoID, xml_data, branch.LogId);
                        }
                        finally
                        {
                            if (File.Exists(xmlTmpFile1))
                            {
                                File.Delete(xmlTmpFile1);
                            }
                            // The file unpacked from .xlo is deleted even when the import fails.
                            if (xmlFile != fileName && File.Exists(xmlFile))
                            {
                                File.Delete(xmlFile);
                            }
                        }
                        // Deletes the caller's own file (not .xlo) once it was imported.
                        if (File.Exists(xmlFile))
                        {
                            File.Delete(xmlFile);
                        }
                    }
                }
                else if (branch.BranchType == BranchType.MobileSales)
                {
                    // Follows the same path as Altum, but with a different split, and only the
                    // first temporary file is deleted afterwards.
                    MobileSalesBranch mobileSalesBranch = BranchDA.SelectMobileSalesBranch(branchId);
                    String xmlFile = fileName;
                    String xmlTmpFile1 = mobileSalesBranch.DefaultOutputFileName + ".xml_temp1";
                    String xmlTmpFile2 = mobileSalesBranch.DefaultOutputFileName + ".xml_temp2";
                    FileInfo fileInfo = new FileInfo(fileName);
                    if (!fileInfo.Exists)
                    {
                        _synchroLog.Add(SynchroLogStatus.Error, "Nie znaleziono pliku " + fileName);
                        status = -1;
                    }
                    else
                    {
                        if (fileInfo.Extension == ".xlo")
                        {
                            xmlFile = mobileSalesBranch.DefaultOutputFileName + ".xml";
                            Common.UnCompressFile(fileName, xmlFile);
                        }
                        try
                        {
                            SynchroFile.SplitXmlSynchroFile(xmlFile, xmlTmpFile1, xmlTmpFile2);
                            String xml_data = File.ReadAllText(xmlTmpFile1, Encoding.UTF8);
                            status = SynchroFileDA.SQLImportXmlSrv(branch.PicoID, xml_data, branch.LogId);
                        }
                        finally
                        {
                            if (File.Exists(xmlTmpFile1))
                            {
                                File.Delete(xmlTmpFile1);
                            }
                        }
                    }
                }

                // Reached only when nothing above threw; the error path logs out in the catch
                // block instead.
                if (branch.BranchType == BranchType.EShop || branch.BranchType == BranchType.iMall24)
                    login.XLLogout();
            }
            catch (Exception e)
            {
                // Any exception is recorded in the log and turned into -1.
                _synchroLog.Add(SynchroLogStatus.Error, e.Message);
                status = -1;
                if (statusLogin == 0)
                    login.XLLogout();
            }
            // Runs after the try/catch, so a log started for an Altum or MobileSales import is
            // stopped on both success and failure.
            if (stopLog)
                _synchroLog.Stop();

            return status;
        }

        /// <summary>
        /// Strips the braces around a pwd value in a case-insensitive match. For example
        /// "UID=u;PWD={a;b};X=1" becomes "UID=u;PWD=a;b;X=1". The match needs ";" both before
        /// "pwd=" and after the closing brace, so a pwd that ends the string without ";" is left
        /// unchanged. Replace removes the braces from every occurrence of "{value}" in the string,
        /// not only the one after pwd.
        /// </summary>
        private static string UsunKlamryZHasla(string connString)
        {
            var regex = Regex.Match(connString, @".*;pwd=\{(.+?)\};.*", RegexOptions.IgnoreCase);

            if (regex.Success)
            {
                connString = connString.Replace("{" + regex.Groups[1].Value + "}", regex.Groups[1].Value);
            }

            return connString;
        }
    }
    #endregion XLSynchro
}
