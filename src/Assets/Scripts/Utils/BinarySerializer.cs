using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Game.Utils
{
    public static class BinarySerializer
    {
        /// <summary>
        /// Выполняет проверку восстановления файла сохранения.
        /// </summary>
        /// <param name="path">Путь к файлу сохранения.</param>
        /// <returns>Результат проверки.</returns>
        public static bool CheckDeserialize(string path)
        {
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
            if (!File.Exists(path)) return null;

            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                BinaryFormatter bf = new BinaryFormatter();
                object result = bf.Deserialize(fs);
                return result;
            }
        }
    }
}
