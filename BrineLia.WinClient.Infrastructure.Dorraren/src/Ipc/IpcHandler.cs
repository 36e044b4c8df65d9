/*
 * Exchanges length-prefixed byte messages with a peer through two named memory-mapped data files
 * and two named auto-reset events that signal when each side's data is ready. Each name gets the
 * current user name appended. A 10-byte message is stored as a four-byte Int32 length then the
 * payload, 14 bytes.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace BrineLia.WinClient.Infrastructure.Dorraren.Ipc
{
    public class IpcHandler : IIpcHandler
    {
        private readonly EventWaitHandle _inputReadyEvent;
        private readonly EventWaitHandle _outputReadyEvent;
        private readonly MemoryMappedFile _inputFile;
        private readonly MemoryMappedFile _outputFile;
        private readonly MemoryMappedFile _iAmHere;

        public IpcHandler(string inputReadyEventName, string outputReadyEventName, string inputMemoryMappedFileName,
            string outputMemoryMappedFileName, string iAmHereMemoryMappedFileName, int maxSharedMemorySize)
        {
            inputReadyEventName += Environment.UserName;
            outputReadyEventName += Environment.UserName;
            inputMemoryMappedFileName += Environment.UserName;
            outputMemoryMappedFileName += Environment.UserName;
            iAmHereMemoryMappedFileName += Environment.UserName;

            // CreateNew throws if this user's mapping already exists, so a second handler fails
            // before any event opens.
            _iAmHere = MemoryMappedFile.CreateNew(iAmHereMemoryMappedFileName, 1L);
            // Opens the peer's event if it exists; auto-reset means each Set releases one wait.
            _inputReadyEvent = new EventWaitHandle(false, EventResetMode.AutoReset, inputReadyEventName);
            _outputReadyEvent = new EventWaitHandle(false, EventResetMode.AutoReset, outputReadyEventName);
            // Creates or joins a mapping of maxSharedMemorySize bytes, which must hold prefix plus
            // payload.
            _inputFile = MemoryMappedFile.CreateOrOpen(inputMemoryMappedFileName, maxSharedMemorySize);
            _outputFile = MemoryMappedFile.CreateOrOpen(outputMemoryMappedFileName, maxSharedMemorySize);
        }

        public bool WaitInputReady()
        {
            // Blocks without timeout until the peer sets the event.
            return _inputReadyEvent.WaitOne();
        }

        public bool SetOutputReady()
        {
            return _outputReadyEvent.Set();
        }

        public byte[] ReadFromInputFile()
        {
            Stream viewStream = _inputFile.CreateViewStream();
            var reader = new BinaryReader(viewStream);
            // ReadBytes stops at the view's end, so a prefix past capacity yields a shorter array.
            int length = reader.ReadInt32();
            byte[] data = reader.ReadBytes(length);
            reader.Close();
            viewStream.Close();

            return data;
        }

        /// <summary>
        /// Writing past the mapped size throws; the view is closed all the same.
        /// </summary>
        public void WriteToOutputFile(byte[] outputData)
        {
            using (Stream viewStream = _outputFile.CreateViewStream())
            using (var writer = new BinaryWriter(viewStream))
            {
                writer.Write(outputData.Length);
                writer.Write(outputData);
            }
        }
    }
}
