/*
 * Static helpers that write game assets to the user's Pictures folder: textures and sprites as
 * PNG-encoded bytes, and audio clips as 16-bit PCM WAV files. Image saving can afterwards resize
 * the written file with System.Drawing. For audio, a blank 44-byte header is written first and the
 * converted samples follow. WriteHeader then seeks back and fills in the header, because the chunk
 * sizes depend on the final file length.
 */
using System;
using System.IO;
using UnityEngine;
using System.Drawing;

namespace Game.Components
{
    public class UiSaveFilePanel : MonoBehaviour
    {

        /// <summary>
        /// Size of a canonical PCM WAV header, made of the RIFF, fmt and data chunk headers.
        /// </summary>
        const int HEADER_SIZE = 44;

        /// <summary>
        /// Snapshot of an AudioClip: the per-channel sample count, the channel count and the
        /// interleaved float samples.
        /// </summary>
        private struct ClipData
        {
            public int samples;
            public int channels;
            public float[] samplesData;
        }





        /// <summary>
        /// Builds the path Pictures/fileName.fileExtension and creates the folder if needed. An
        /// empty fileName gives a name made only of the extension, such as ".jpg".
        /// </summary>
        static string GetPath(string fileExtension, string fileName, string windowTitle)
        {



            string ImagesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "/";

            if (!Directory.Exists(ImagesPath))
            {
                Directory.CreateDirectory(ImagesPath);
            }

            return ImagesPath + fileName + "." + fileExtension;

        }
        /// <summary>
        /// Draws the source onto a new bitmap of the requested size with bicubic interpolation and
        /// disposes the source, leaving the caller with only the new image to own.
        /// </summary>
        public static Image ResizeImg(Image img, int newWidth, int newHeight)
        {
            Image newImage = new Bitmap(newWidth, newHeight);
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic; // Качество рендеринга
                gr.DrawImage(img, 0, 0, newWidth, newHeight);

                gr.Dispose();
                // Disposing the source releases the file lock that Image.FromFile holds, which
                // lets SaveImage overwrite the same path.
                img.Dispose();

            }
            return newImage;
        }

        /// <summary>
        /// Writes the texture's PNG bytes to the path; the extension only names the file. When both
        /// size components are positive, the saved file is reloaded, resized and saved over itself.
        /// Any exception is logged and returns false, as does a null texture.
        /// </summary>
        public static bool SaveImage(Texture2D texture, string fileExtension = "jpg", string fileName = "", string windowTitle = "Сохранить", Vector2 size = new Vector2())
        {
            if (texture != null)
            {
                try
                {
                    byte[] file = texture.EncodeToPNG();
                    string SavedFilePath = GetPath(fileExtension, fileName, windowTitle);


                    if (file != null && !string.IsNullOrEmpty(SavedFilePath))
                    {
                        FileStream fileStream = File.Open(SavedFilePath, FileMode.Create);
                        using (BinaryWriter bw = new BinaryWriter(fileStream))
                        {
                            bw.Write(file); //Сохраняемая текстура
                        }
                        fileStream.Close();

                        // The default size of zero skips resizing, and so does a size such as
                        // (100, 0).
                        if (size.x > 0 && size.y > 0)
                        {
                            Image img = Image.FromFile(SavedFilePath);
                            using (Image resized = ResizeImg(img, (int)size.x, (int)size.y))
                            {
                                resized.Save(SavedFilePath);
                            }
                        }

                        return true;
                    }
                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.Log(e);
                    return false;
                }

            }
            UnityEngine.Debug.Log("Texture2D is Empty");
            return false;

        }

        /// <summary>
        /// Works like the texture overload but without resizing, writing the sprite's whole
        /// texture, so a sprite cut from an atlas saves the full atlas.
        /// </summary>
        public static bool SaveImage(Sprite sprite, string fileExtension = "jpg", string fileName = "", string windowTitle = "Сохранить")
        {
            if (sprite != null)
            {
                try
                {

                    byte[] file = sprite.texture.EncodeToPNG();
                    string SavedFilePath = GetPath(fileExtension, fileName, windowTitle);


                    if (file != null && !string.IsNullOrEmpty(SavedFilePath))
                    {
                        FileStream fileStream = File.Open(SavedFilePath, FileMode.Create);
                        using (BinaryWriter bw = new BinaryWriter(fileStream))
                        {
                            bw.Write(file); //Сохраняемая текстура
                        }
                        fileStream.Close();
                        return true;
                    }

                    


                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.Log(e);
                    return false;
                }
                
            }
            UnityEngine.Debug.Log("Sprite is Empty");
            return false;
                
        }


        /// <summary>
        /// Saves the clip as a WAV file and returns true once the file is written. Exceptions,
        /// including the one a null clip causes, are logged and return false.
        /// </summary>
        public static bool SaveMusic(AudioClip clip, string fileExtension = "wav", string fileName = "", string windowTitle = "Сохранить")
        {
            try
            {
            string SavedFilePath = GetPath(fileExtension, fileName, windowTitle);
            if(!string.IsNullOrEmpty(SavedFilePath))
            {
                //Создаем объект структуры и задаем параметры аудиоклипа
                ClipData clipData = new ClipData();
                clipData.samples = clip.samples;
                clipData.channels = clip.channels;
                //Инициализируем массив (кол-во сэплов, умноженное на кол-во каналов)
                float[] temp = new float[clip.samples * clip.channels];
                //Получаем данные аудиоклипа
                clip.GetData(temp, 0);
                clipData.samplesData = temp;

                FileStream fileStream = new FileStream(SavedFilePath, FileMode.Create);

                try
                {
                byte empty = 0;
                // Placeholder bytes reserve room for the header, because the data must start at
                // byte 44.
                for (int i = 0; i < HEADER_SIZE; i++)
                {
                    //Записываем пустой заголовок в файл
                    fileStream.WriteByte(empty);
                }

                using (MemoryStream memoryStream = new MemoryStream())
                {

                    //Приводит данные к формату 16-битного знакового PCM и записывает в файл
                    ConvertAndWrite(memoryStream, clipData);

                    // The data goes in before the header, because the header's RIFF size is
                    // computed from the finished file length.
                    memoryStream.WriteTo(fileStream);

                    //Записываем заголовок в файл
                    WriteHeader(fileStream, clip);

                    //Закрываем файл записи
                    fileStream.Close();
                }
                }
                finally
                {
                    if (fileStream != null)
                        fileStream.Dispose();
                }
                return true;
            }
            return false;
            }
            catch(System.Exception e)
            {
                UnityEngine.Debug.Log(e);
                return false;
            }
        }




        /// <summary>
        /// Scales each float by 32767 into a 16-bit integer, so samples are expected to lie in
        /// -1..1; for example, 0.5 becomes 16383 after truncation. Buffer.BlockCopy then copies the
        /// raw bytes of the shorts, two per sample, in machine byte order.
        /// </summary>
        private static void ConvertAndWrite(MemoryStream fileStream, ClipData clipData)
        {
            float[] samples = new float[clipData.samples * clipData.channels];
            samples = clipData.samplesData;
            Int16[] intData = new Int16[samples.Length];

            Byte[] bytesData = new Byte[samples.Length * 2];

            for (int i = 0; i < samples.Length; i++)
            {
                intData[i] = (short)(samples[i] * 32767f);
            }

            Buffer.BlockCopy(intData, 0, bytesData, 0, bytesData.Length);

            fileStream.Write(bytesData, 0, bytesData.Length);
        }

        /// <summary>
        /// Seeks to the start and overwrites the 44 placeholder bytes with the RIFF, fmt and data
        /// headers. For one second of 44100 Hz stereo, the data size is 176400, the file length
        /// 176444, the RIFF size 176436, the byte rate 176400 and the block align 4. All fields
        /// rely on BitConverter producing little-endian bytes.
        /// </summary>
        private static void WriteHeader(FileStream fileStream, AudioClip clip)
        {
            int hz = clip.frequency;
            int channels = clip.channels;
            int samples = clip.samples;

            fileStream.Seek(0, SeekOrigin.Begin);
            

            Byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
            fileStream.Write(riff, 0, 4);

            Byte[] chunkSize = BitConverter.GetBytes((int)fileStream.Length - 8);
            fileStream.Write(chunkSize, 0, 4);

            Byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
            fileStream.Write(wave, 0, 4);

            Byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");

            fileStream.Write(fmt, 0, 4);

            Byte[] subChunk1 = BitConverter.GetBytes(16);
            fileStream.Write(subChunk1, 0, 4);

            UInt16 one = 1;

            Byte[] audioFormat = BitConverter.GetBytes(one);
            fileStream.Write(audioFormat, 0, 2);

            // GetBytes of an int gives four bytes, and only the first two, the low half on a
            // little-endian machine, are written as the channel count.
            Byte[] numChannels = BitConverter.GetBytes(channels);
            fileStream.Write(numChannels, 0, 2);

            Byte[] sampleRate = BitConverter.GetBytes(hz);
            fileStream.Write(sampleRate, 0, 4);

            Byte[] byteRate = BitConverter.GetBytes(hz * channels * 2);
            fileStream.Write(byteRate, 0, 4);

            UInt16 blockAlign = (ushort)(channels * 2);
            fileStream.Write(BitConverter.GetBytes(blockAlign), 0, 2);

            UInt16 bps = 16;
            Byte[] bitsPerSample = BitConverter.GetBytes(bps);
            fileStream.Write(bitsPerSample, 0, 2);

            Byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
            fileStream.Write(datastring, 0, 4);

            Byte[] subChunk2 = BitConverter.GetBytes(samples * channels * 2);
            fileStream.Write(subChunk2, 0, 4);

        }

    }
}
