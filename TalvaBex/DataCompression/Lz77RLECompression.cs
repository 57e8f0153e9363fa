/*
 * Compresses byte arrays with an LZ77-style scheme plus run-length counts, and decompresses them,
 * using a sliding dictionary held in a CycleBuffer<byte> that every call rebuilds. CompressData
 * picks greedy matches through FindPhraseInDictionary. WriteData then emits one record per match
 * or literal, using IsCurrentDataFragmentEqual to count repeats and CopyDataToDictionary to feed
 * literals back into the dictionary. A record is a 2-byte signed depth, a 2-byte length, a count
 * byte or the literal bytes, and one trailing byte, with numbers converted by ProtocolHelper.
 * DecompressData replays the same dictionary updates in the same order, and an exception on either
 * side yields an empty array.
 */
using System;
using System.Linq;
using System.Text;
using TalvaBex.DataBuffer;
using TalvaBex.Helpers;


namespace TalvaBex.DataCompression
{
    public class Lz77RLECompression
    {
        private readonly int repeatedPackagesNumberMax;
        private readonly int minimalDataFragmentLength;
        private readonly int maximalDataFragmentLength;
        private readonly int dictionarySize;
        /// <summary>
        /// Seed bytes placed first in the dictionary; the compressor and decompressor must seed
        /// identically so that a depth points at the same bytes on both sides.
        /// </summary>
        private readonly byte[] initialDictionaryData = new byte[] { 0x00, 0x00, 0xFF, 0xFF, 0x5D, 0x2C, 0x20, 0x2E, 0x20, 0x5B, 0x7B, 0x20, 0x20, 0x7D, 0x4D, 0x5A, 0x20, 0x44, 0x61, 0x74, 0x61, 0x20, 0x69, 0x64 };

        private CycleBuffer<byte> dictionaryBuffer;

        public Lz77RLECompression(int repeatedPackagesNumberMax = 32,
            int minimalDataFragmentLength = 2,
            int maximalDataFragmentLength = 32,
            int dictionarySize = 128)
        {
            // The cap is 255 because the repeat count is written as a single byte.
            if (repeatedPackagesNumberMax > 255)
                this.repeatedPackagesNumberMax = 255;
            else
                this.repeatedPackagesNumberMax = repeatedPackagesNumberMax;

            this.minimalDataFragmentLength = minimalDataFragmentLength;
            this.maximalDataFragmentLength = maximalDataFragmentLength;
            this.dictionarySize = dictionarySize;
        }

        /// <summary>
        /// A fresh dictionary per call means each compressed array decodes on its own. The 24 table
        /// bytes go in first, then (byte)i fills the remaining slots: with size 128, slots 24..127
        /// hold the values 24..127.
        /// </summary>
        private void InitializeDictionary()
        {
            dictionaryBuffer = new(dictionarySize, enableOverwriting:true);
            for (var i = 0; i < dictionarySize; i++)
            {
                if (i < initialDictionaryData.Length)
                    dictionaryBuffer.PutDataToBuffer(initialDictionaryData[i]);
                else
                    dictionaryBuffer.PutDataToBuffer((byte)i);
            }
        }

        public byte[] CompressData(byte[] data)
        {
            // Null gives an empty array, while an empty input gives only the 4-byte length header.
            if (data == null) return Array.Empty<byte>();
            InitializeDictionary();
            byte[] compressedData;
            // Working buffer of 3 × input + 100 bytes; a write past its end throws, and the catch
            // then returns an empty array for the whole call.
            var outputData = new byte[3 * data.Length + 100];
            var inputDataIndex = 0;
            var outputDataIndex = 0;
            var compressedDataSize = 0;
            try
            {
                while (inputDataIndex < data.Length)
                {
                    var dataAvailable = false;
                    // Greedy search: the longest fragment is tried first and shortened by one down
                    // to minimalDataFragmentLength, so the first length found in the dictionary is
                    // used.
                    var fragmentLength = maximalDataFragmentLength;
                    do
                    {
                        int dictionaryDepth;
                        dataAvailable = FindPhraseInDictionary(fragmentLength, inputDataIndex, data, out dictionaryDepth);
                        if (dataAvailable)
                        {
                            WriteData(fragmentLength, dictionaryDepth, data, ref inputDataIndex, outputData, ref outputDataIndex,
                                ref compressedDataSize);
                            break;
                        }

                        fragmentLength--;
                    } while (fragmentLength >= minimalDataFragmentLength);

                    if (!dataAvailable)
                    {
                        // With no dictionary match, up to maximalDataFragmentLength bytes (fewer
                        // at the end of input) go out as a literal record with depth 0.
                        var lastDataFragmentSize = Math.Min(maximalDataFragmentLength, data.Length - inputDataIndex);
                        if (lastDataFragmentSize < 0)
                            throw new ArgumentOutOfRangeException("lastDataFragmentSize",
                                "Last data fragment size less then zero");
                        WriteData(lastDataFragmentSize, 0, data, ref inputDataIndex, outputData, ref outputDataIndex,
                            ref compressedDataSize);
                    }
                }

                // The original length goes first as 4 bytes from ProtocolHelper, then the records;
                // DecompressData reads this length first to size its result.
                compressedData = new byte[4 + compressedDataSize];
                var arraySizeData = ProtocolHelper.GetBytes(data.Length);
                Array.Copy(arraySizeData, 0, compressedData, 0, 4);
                Array.Copy(outputData, 0, compressedData, 4, compressedDataSize);
            }
            catch
            {
                compressedData = Array.Empty<byte>();
            }

            return compressedData;
        }

        /// <summary>
        /// Writes one record and moves inputDataIndex past what it covered. It first counts how
        /// many consecutive input fragments of phraseLength equal the same dictionary phrase, up to
        /// repeatedPackagesNumberMax. With no repeats it writes depth, length and the literal
        /// bytes, and appends those bytes to the dictionary. With repeats it writes the negated
        /// depth, the length and the count byte, and skips count × length input bytes. Either way
        /// one input byte follows verbatim, or 0x00 at the end of input, which the decoder does not
        /// read. The return value counts only the literal and the trailing byte.
        /// </summary>
        private int WriteData(int phraseLength, int dictionaryDepth, byte[] inputData, ref int inputDataIndex,
            byte[] compressedData, ref int compressedDataIndex, ref int compressedDataSize)
        {
            if (phraseLength == 0) return 0;
            var writtenDataLength = 0;
            var fragmentCounter = 0;
            //Поиск повторяющихся фрагментов
            for (var i = 0; i < repeatedPackagesNumberMax; i++)
            {
                if (IsCurrentDataFragmentEqual(phraseLength, dictionaryDepth, inputDataIndex + phraseLength * i, inputData))
                {
                    fragmentCounter++;
                }
                else
                {
                    break;
                }
            }
            
            //Запись нового фрагмента
            if (fragmentCounter == 0)
            {
                //Глубина словаря
                var dictionaryDepthBytes = ProtocolHelper.GetBytes((short)dictionaryDepth);
                Array.Copy(dictionaryDepthBytes, 0, compressedData, compressedDataIndex, 2);
                compressedDataIndex += 2;
                compressedDataSize += 2;
                //Длина фрагмента
                var fragmentLengthData = ProtocolHelper.GetBytes((short)phraseLength);
                Array.Copy(fragmentLengthData, 0, compressedData, compressedDataIndex, 2);
                compressedDataIndex += 2;
                compressedDataSize += 2;
                //Данные фрагмента
                for (var i = 0; i < phraseLength; i++)
                {
                    compressedData[compressedDataIndex++] = inputData[inputDataIndex++];
                }

                writtenDataLength = phraseLength;
                compressedDataSize += phraseLength;
                //Копирование данных в словарь
                CopyDataToDictionary(writtenDataLength, inputDataIndex, inputData);
                //Запись следующего байта
                if (inputDataIndex < inputData.Length)
                {
                    compressedData[compressedDataIndex++] = inputData[inputDataIndex++];
                    writtenDataLength += 1;
                    compressedDataSize += 1;
                }
                else
                {
                    compressedData[compressedDataIndex++] = 0x00;
                    compressedDataSize += 1;
                }

            }
            else //Запись числа вхождений данного фрагмента в массив
            {
                //Глубина словаря
                var dictionaryDepthBytes = ProtocolHelper.GetBytes((short)(-dictionaryDepth));
                // Example: phrase "AB" at depth 10 and input ABABABX give the record −10, 2, 3,
                // 'X', which is 6 bytes for 7 input bytes.
                Array.Copy(dictionaryDepthBytes, 0, compressedData, compressedDataIndex, 2);
                compressedDataIndex += 2;
                compressedDataSize += 2;
                //Длина фрагмента
                var fragmentLengthData = ProtocolHelper.GetBytes((short)phraseLength);
                Array.Copy(fragmentLengthData, 0, compressedData, compressedDataIndex, 2);
                compressedDataIndex += 2;
                compressedDataSize += 2;
                //Число индификаторов фрагментов
                compressedData[compressedDataIndex++] = (byte)fragmentCounter;
                compressedDataSize += 1;
                //Запись следующего блока данных
                inputDataIndex += fragmentCounter * phraseLength;
                if (inputDataIndex < inputData.Length)
                {
                    compressedData[compressedDataIndex++] = inputData[inputDataIndex++];
                    writtenDataLength += 1;
                    compressedDataSize += 1;
                }
                else
                {
                    compressedData[compressedDataIndex++] = 0x00;
                    compressedDataSize += 1;
                }
            } 
            return writtenDataLength;
        }

        /// <summary>
        /// Called after inputDataIndex has moved past the literal, so the literal starts at
        /// dataIndex − writtenBytesNumber.
        /// </summary>
        private void CopyDataToDictionary(int writtenBytesNumber, int dataIndex, byte[] inputData)
        {
            if (writtenBytesNumber == 0) return;
            var arr = new byte[writtenBytesNumber];
            Array.Copy(inputData, dataIndex - writtenBytesNumber, arr, 0, writtenBytesNumber);
            dictionaryBuffer.PutDataArrayToBuffer(arr);
        }
        private bool IsCurrentDataFragmentEqual(int phraseLength, int dictionaryDepth, int dataIndex, byte[] inputData)
        {
            var result = true;
            // Depth counts back from the end of the dictionary copy: depth 28 in a 128-byte
            // dictionary reads from index 100.
            var readIndex = dictionarySize - dictionaryDepth;
            var dictionaryData = dictionaryBuffer.GetDataCopyFromBuffer();
            try
            {
                for (var i = 0; i < phraseLength; i++)
                {
                    if (inputData[dataIndex + i] != dictionaryData[readIndex + i])
                    {
                        result = false;
                        break;
                    }

                    result &= true;
                }
            }
            catch
            {
                // Running past the end of the input or of the dictionary throws and counts as a
                // mismatch, which ends repeat counting near the end of the data.
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Scans the dictionary copy from index 0 and takes the first position where phraseLength
        /// input bytes match, reporting depth = dictionarySize − position. It gives up once fewer
        /// than phraseLength dictionary bytes remain after the position. A fragment that runs past
        /// the end of the input throws and yields false, so CompressData retries with a shorter
        /// length.
        /// </summary>
        private bool FindPhraseInDictionary(int phraseLength, int dataIndex, byte[] inputData,
            out int dictionaryDepth)
        {
            var result = false;
            var dictionaryData = dictionaryBuffer.GetDataCopyFromBuffer();
            dictionaryDepth = 0;
            try
            {
                for (var i = 0; i < dictionarySize; i++)
                {
                    result = true;
                    for (var j = 0; j < phraseLength; j++)
                    {
                        if ((dictionarySize - i) < phraseLength)
                        {
                            result = false;
                            return result;
                        }

                        if (inputData[dataIndex + j] != dictionaryData[i + j])
                        {
                            result = false;
                            break;
                        }

                        result &= true;
                        dictionaryDepth = dictionarySize - i;
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Reverses CompressData: it seeds the same dictionary, reads the 4-byte original length,
        /// then decodes records until that many bytes have been produced.
        /// </summary>
        public byte[] DecompressData(byte[] data)
        {
            if (data == null) return Array.Empty<byte>();
            byte[] outputData;
            var index = 0;
            try
            {
                InitializeDictionary();
                var counter = 0;
                var arraySizeData = new byte[4];
                Array.Copy(data, arraySizeData, 4);
                var arraySize = ProtocolHelper.GetInt32(arraySizeData, 0);
                counter += 4;
                outputData = new byte[arraySize];
                // A do-while always reads at least one record; for a header-only input that read
                // throws, and the catch returns the empty array that matches the empty original.
                do
                {
                    var phraseIndexBytes = new byte[2];
                    Array.Copy(data, counter, phraseIndexBytes, 0, 2);
                    var phraseIndex = ProtocolHelper.GetInt16(phraseIndexBytes, 0);
                    counter += 2;

                    var phraseNumberBytes = new byte[2];
                    Array.Copy(data, counter, phraseNumberBytes, 0, 2);
                    var phraseNumber = ProtocolHelper.GetInt16(phraseNumberBytes, 0);
                    counter += 2;

                    var repeatedPackagesNumber = 0;
                    // A negative depth marks a repeat record, and only then is a count byte
                    // present.
                    if (phraseIndex < 0)
                    {
                        phraseIndex *= -1;
                        repeatedPackagesNumber = data[counter];
                        counter++;
                    }

                    if (repeatedPackagesNumber > 0)
                    {
                        var dictionaryDataStore = dictionaryBuffer.GetDataCopyFromBuffer();
                        for (var i = 0; i < repeatedPackagesNumber; i++)
                        {
                            // Every repetition copies the same dictionary slice into the next
                            // phraseNumber output slots.
                            var dictionaryReadingIndex = dictionarySize - phraseIndex;
                            Array.Copy(dictionaryDataStore, dictionaryReadingIndex,
                                outputData, index + i * phraseNumber, phraseNumber);
                        }

                        index += repeatedPackagesNumber * phraseNumber;
                    }
                    else
                    {
                        // Depth 0 is a literal: its bytes are copied to the output and also added
                        // to the dictionary, as the compressor did.
                        if (phraseIndex == 0)
                        {
                            var dataFragment = new byte[phraseNumber];
                            Array.Copy(data, counter, dataFragment, 0, phraseNumber);
                            Array.Copy(data, counter, outputData, index, phraseNumber);
                            index += phraseNumber;
                            dictionaryBuffer.PutDataArrayToBuffer(dataFragment);
                        }
                        else
                        {
                            var dictionary = dictionaryBuffer.GetDataCopyFromBuffer();
                            var dictionaryReadingIndex = dictionarySize - phraseIndex;
                            Array.Copy(dictionary, dictionaryReadingIndex, outputData, index, phraseNumber);
                            index += phraseNumber;
                        }

                        // Skips the phraseNumber bytes after the header in both cases, including a
                        // positive depth that has no count.
                        counter += phraseNumber;
                    }

                    //Запись следующего байта
                    if (index < arraySize)
                        outputData[index++] = data[counter++];
                } while (index < arraySize);

                // Ending at a size other than the declared one also yields an empty array.
                if (index != arraySize)
                    outputData = Array.Empty<byte>();
            }
            catch (Exception)
            {
                outputData = Array.Empty<byte>();
            }

            return outputData;
        }
    }
}
