// Stand-in for the OpenAI client's files: uploads are kept in memory.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace OpenAI.Files
{
    public sealed class FileUploadRequest
    {
        public FileUploadRequest(Stream stream, string fileName, string purpose)
        {
            Stream = stream;
            FileName = fileName;
            Purpose = purpose;
        }

        public Stream Stream { get; }

        public string FileName { get; }

        public string Purpose { get; }
    }

    public sealed class FileResponse
    {
        internal FileResponse(string id, string fileName, string purpose, byte[] content)
        {
            Id = id;
            FileName = fileName;
            Purpose = purpose;
            Content = content;
        }

        public string Id { get; }

        public string FileName { get; }

        public string Purpose { get; }

        public int Bytes => Content.Length;

        internal byte[] Content { get; }
    }

    public sealed class FilesEndpoint
    {
        public Task<FileResponse> UploadFileAsync(FileUploadRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var content = new MemoryStream();
            request.Stream.CopyTo(content);
            var file = new FileResponse(OpenAIService.NewId("file-"), request.FileName, request.Purpose, content.ToArray());
            OpenAIService.Files[file.Id] = file;
            return Task.FromResult(file);
        }

        /// <summary>
        /// An unknown id gives false in this stub, while the real service answers it with an error,
        /// which the client throws.
        /// </summary>
        public Task<bool> DeleteFileAsync(string fileId, CancellationToken cancellationToken = default)
            => Task.FromResult(OpenAIService.Files.Remove(fileId));
    }
}
