// Seam to the server's kept data (CloudData, issue 19's helper writes it; this file goes at the merge): a file added to
// a project is written to files/{projectId}/{fileId} beside the program.
using System;
using System.IO;

namespace FiberizerCloud
{
    public static class CloudData
    {
        public static Guid AddFile(Guid projectId, string name, byte[] body)
        {
            var id = Guid.NewGuid();
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files", projectId.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, id.ToString()), body);
            return id;
        }
    }
}
