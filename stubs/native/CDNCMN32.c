/* Stand-in for the ERP's CDNCMN32.dll: CzyXLWChmurze tells whether the ERP runs in the cloud; here it doesn't. */
unsigned char CzyXLWChmurze(void) { return 0; }
