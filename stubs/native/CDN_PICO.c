/* Stand-in for the ERP's CDN_PICO.dll: synchronisation with an Optima branch. SynchroOptima records
   the run and each option bit it was given in the synchronisation event list (zdarzenia.h). */
#include "zdarzenia.h"

void SynchroOptima(int lPico, int lOpcje)
{
    FILE *f = zdarzenia_otworz();
    zdarzenie(f, 0, 2, "Synchronizacja z Optimą oddziału nr %d", lPico);
    zdarzenie(f, 1, 2, "Opcje synchronizacji: %d", lOpcje);
    for (int bit = 0; bit < 31; bit++)
        if (lOpcje & (1 << bit))
            zdarzenie(f, 2, 2, "Opcja %d", 1 << bit);
    if (f)
        fclose(f);
}
