/*
 * W400 procedures 0 to 5; each value plus 401 gives the matching TestnormID.
 */
namespace NORDELIX.DORREVAN.W400
{
internal enum Verfahren
{
	KV,
	BNV,
	NV_2004,
	BNV_BWB,
	NV_2020,
    NV_EM
}
}
