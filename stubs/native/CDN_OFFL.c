/* Stand-in for the ERP's CDN_OFFL.dll: the branch import engine. SynchroImportSrv/SynchroImportCli
   record what they were asked to do in the synchronisation event list (zdarzenia.h). */
#include "zdarzenia.h"

static void import(int lPico, const char *strona)
{
    FILE *f = zdarzenia_otworz();
    zdarzenie(f, 0, 2, "Import danych oddziału nr %d (%s)", lPico, strona);
    zdarzenie(f, 1, 2, "Zaimportowano dane oddziału nr %d", lPico);
    if (f)
        fclose(f);
}

void SynchroImportSrv(int lPico) { import(lPico, "serwer"); }
void SynchroImportCli(int lPico) { import(lPico, "oddział"); }
