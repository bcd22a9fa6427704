/*
 * Int choices numbered 1 to 5: File, Catalog, Blob, Signer, Cert; no member is zero.
 */
namespace Talnotix.Common.Windows
{
    public enum UnionChoice : int
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }
}
