/*
 * Names the hash algorithms Hasher accepts; a member's name is the string given to
 * HashAlgorithm.Create.
 */
namespace GARDANIXFileIO.Helper
{
    public enum HashType
    {
        MD5
    }
}
