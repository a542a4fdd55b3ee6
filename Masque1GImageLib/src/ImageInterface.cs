/*
 * Declares a record-by-record image reader contract and the two image formats it supports.
 */
namespace Masque1GImageLib
{
    public interface ImageInterface
    {
        byte[] GetNextRecord(out bool done);
        void Close();
        int LineCount { get; }
    }

    public enum ImageType
    {
        Hex,
        SRec
    }
}
