/*
 * Abstracts a platform store of byte arrays, each addressed by a partition key plus a blob name.
 * It supports reads, writes, existence checks and deleting a blob only if it is present.
 */
namespace Briveren.Client.PlatformSpecific.Abstract
{
    public interface IBlobStorage
    {
        byte[] GetBlobData(string partitionKey, string blobName);
        void PutBlobData(string partitionKey, string blobName, byte[] data);
        void DeleteBlobIfExist(string partitionKey, string blobName);
        bool Exists(string partitionKey, string blobName);
    }
}
