/*
 * Program-wide helpers: a daily log file, recursive folder copy, AES encryption of a file, and a
 * small key/value settings file beside the program. Logging and every settings read and write take
 * the same lock, so within this process they never overlap and one write cannot lose another
 * write's key.
 */
using Dongle;
using MyVision;
using Newtonsoft.Json;
using Serilog;
using System.Security.Cryptography;
using System.Text;

namespace MyTool
{
    public static class Tool
    {
        private static readonly object configLock = new object();
        private static ILogger logger;
        private static string loggerPath;

        /// <summary>
        /// The program's own settings, beside the program.
        /// </summary>
        public static string ConfigPath => GlobalVar.strApplicationPath + "Config.json";

        /// <summary>
        /// A first start has one product.
        /// </summary>
        private static readonly Dictionary<string, string> defaultConfig = new Dictionary<string, string>
        {
            { "产品列表", "默认产品" },
            { "当前产品", "默认产品" },
        };

        public static bool CheckDog() => SoftDog.Check() == 0;

        public static bool RegistrationDog() => SoftDog.Register() == 0;

        /// <summary>
        /// One log file a day in the Log folder beside the program.
        /// </summary>
        public static void AddLog(string msg)
        {
            lock (configLock)
            {
                string path = Path.Combine(GlobalVar.strApplicationPath, "Log", "log.txt");
                // The logger is rebuilt when the program path changes, and the old logger is
                // disposed first so its file is released.
                if (logger == null || loggerPath != path)
                {
                    (logger as IDisposable)?.Dispose();
                    // Serilog adds the day to the file name and starts a new file each day; shared
                    // lets other processes write to the same file.
                    logger = new LoggerConfiguration().WriteTo.File(path, rollingInterval: RollingInterval.Day, shared: true).CreateLogger();
                    loggerPath = path;
                }
                logger.Information(msg);
            }
        }

        /// <summary>
        /// Copies the whole tree; false when the source is missing or a copy fails.
        /// </summary>
        public static bool CopyDirectory(string sourceDir, string destDir)
        {
            try
            {
                if (!Directory.Exists(sourceDir)) return false;
                Directory.CreateDirectory(destDir);
                foreach (var file in Directory.GetFiles(sourceDir))
                    File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
                foreach (var dir in Directory.GetDirectories(sourceDir))
                    if (!CopyDirectory(dir, Path.Combine(destDir, Path.GetFileName(dir)))) return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes an AES copy of the file; the key and iv strings are hashed to the key and iv.
        /// </summary>
        public static void EncryptFile(string sourceFile, string destFile, string key, string iv)
        {
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            using (var md5 = MD5.Create())
            {
                // SHA-256 yields 32 bytes, so any key string gives an AES-256 key; a null key
                // hashes like "".
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
                // MD5 yields 16 bytes, the AES block size the IV must have.
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(iv ?? ""));
                // destFile is created or truncated. The CryptoStream is disposed before the output
                // file, and that disposal writes the final padded block.
                using (var input = File.OpenRead(sourceFile))
                using (var output = File.Create(destFile))
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    input.CopyTo(crypto);
            }
        }

        private static Dictionary<string, string> ReadConfig()
        {
            // A copy is returned, so writing a key never changes defaultConfig.
            if (!File.Exists(ConfigPath)) return new Dictionary<string, string>(defaultConfig);
            // A file holding JSON null gives an empty table; bad JSON throws to the caller.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(ConfigPath, Encoding.UTF8))
                   ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// A key that was never written gives its default, or "" and false.
        /// </summary>
        public static bool ReadStringConfig(string key, out string value)
        {
            lock (configLock)
            {
                try
                {
                    // A value in the file wins over the defaults. If the file can't be read, the
                    // result is "" and false without trying the defaults.
                    if (ReadConfig().TryGetValue(key, out value) || defaultConfig.TryGetValue(key, out value)) return true;
                }
                catch
                {
                }
                value = string.Empty;
                return false;
            }
        }

        public static bool WriteConfig(string key, string value)
        {
            lock (configLock)
            {
                try
                {
                    // The whole table is read and rewritten, so the other keys are kept; with no
                    // file yet, the defaults are written along with the new key.
                    var config = ReadConfig();
                    config[key] = value;
                    File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented), Encoding.UTF8);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
