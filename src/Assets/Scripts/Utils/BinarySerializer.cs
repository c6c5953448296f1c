using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Assets.Game.Services;
using Game.Classes;

namespace Game.Utils
{
    public static class BinarySerializer
    {
        /// <summary>
        /// Допускает при восстановлении только типы, которые хранят файлы сохранения.
        /// </summary>
        sealed class SaveFileBinder : SerializationBinder
        {
            /// <summary>
            /// Types are matched only by their full name, and the assembly name is ignored. Any
            /// other type in the stream throws, so the whole load fails.
            /// </summary>
            static readonly Type[] allowed = { typeof(string[]), typeof(Hashtable), typeof(UserProfile), typeof(ScoreData), typeof(ScoreData[]), typeof(string), typeof(int), typeof(float), typeof(bool) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in allowed)
                {
                    if (type.FullName == typeName) return type;
                }
                throw new SerializationException("Unexpected type in a save file: " + typeName);
            }
        }

        /// <summary>
        /// Выполняет проверку восстановления файла сохранения.
        /// </summary>
        /// <param name="path">Путь к файлу сохранения.</param>
        /// <returns>Результат проверки.</returns>
        public static bool CheckDeserialize(string path)
        {
            // Returns false for a missing file and for any exception thrown while reading.
            if (!File.Exists(path)) return false;

            try
            {
                Deserialize(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The serialize.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="obj">
        /// The obj.
        /// </param>
        public static void Serialize(string path, object obj)
        {

            // FileMode.Create replaces any existing file at the path.
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                BinaryFormatter bf = new BinaryFormatter();

                bf.Serialize(fs, obj);
            }

        }

        /// <summary>
        /// The deserialize.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>The deserialize.</returns>
        public static object Deserialize(string path)
        {
            // A missing file gives null here rather than an exception.
            if (!File.Exists(path)) return null;

            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SaveFileBinder();
                return bf.Deserialize(fs);
            }
        }
    }
}
