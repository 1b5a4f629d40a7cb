// Stand-in for the download service: a local folder stands for the server. The setting RES_SERVER
// (environment variable) names it; by default it is the "server" folder beside the running program.
using System;
using System.IO;
using UnityEngine;

namespace VLResFactory
{
    public class ResFile
    {
        public string ResourceId;
        public string LocalPath;
        public string Platform;
        public string Error;
    }

    public class ResFactory
    {
        public static ResFactory Instance { get; } = new ResFactory();

        // Copies the file named resId from the server into the streaming-assets "files" folder.
        public void GetAssetFile(string resId, Action<ResFile> complete, Action<Func<float>> progress, bool forceDownload, string fileType)
        {
            string server = Environment.GetEnvironmentVariable("RES_SERVER") ?? Path.Combine(AppContext.BaseDirectory, "server");
            string source = Path.Combine(server, resId);
            var res = new ResFile { ResourceId = resId, Platform = fileType == "PLATFORM_FILE" ? Environment.OSVersion.Platform.ToString() : null };
            if (File.Exists(source))
            {
                string folder = Application.streamingAssetsPath + "/files/";
                Directory.CreateDirectory(folder);
                res.LocalPath = folder + resId;
                File.Copy(source, res.LocalPath, true);
            }
            else
            {
                res.Error = "Resource not found on the server: " + resId;
            }
            progress?.Invoke(() => 1f);
            complete?.Invoke(res);
        }
    }

    public class ResLoader
    {
        public void LoadShader(string localPath, Action<Shader> complete, Action<float> progress) => Load(localPath, complete, progress);

        public void LoadComputeShader(string localPath, Action<ComputeShader> complete, Action<float> progress) => Load(localPath, complete, progress);

        public void LoadTexture(string localPath, Action<Texture2D> complete, Action<float> progress) => Load(localPath, complete, progress);

        // Makes the asset from the local file, named after it; null when the file is missing.
        private static void Load<T>(string localPath, Action<T> complete, Action<float> progress) where T : Asset, new()
        {
            progress?.Invoke(1f);
            complete?.Invoke(File.Exists(localPath) ? new T { name = Path.GetFileName(localPath), text = File.ReadAllText(localPath) } : null);
        }
    }
}
