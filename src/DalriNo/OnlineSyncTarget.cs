using System.Linq;
using Microsoft.Xna.Framework.Net;

namespace DalriNo
{
    /// <summary>
    /// Callback with no arguments that runs after synchronization stops.
    /// </summary>
    public delegate void AfterStopDelegate();

    /// <summary>
    /// This interface contains all stuff you need to implement
    /// so that the networking system knows how to synchronize your data.
    /// </summary>
    public interface IOnlineSyncTarget
    {

        /// <summary>
        /// Tells that the network system is just about to read/write network data
        /// and your object should prepare itself for communication.
        /// 
        /// Implementations should usually reset any "temporary" data here,
        /// and call the appropriate functions in the network system to get notified
        /// of incoming data.
        /// </summary>
        void startSynchronization();

        /// <summary>
        /// Tells that the network system is done reading/writing network data
        /// and your object should use that new data if possible.
        /// </summary>
        void endSynchronization();

        /// <summary>
        /// Called only when the network is going to send data. Prior to the start of
        /// the read/write process, in fact. This function should prepare this object's data for
        /// transmission, if necessary. The object is explicitly allowed to assume
        /// that after this call the immediately following calls are going to be *not*
        /// for read, but for write.
        /// </summary>
        void prepareForSending();

        /// <summary>
        /// The network system calls this function to write a bit of information 
        /// to the network. The network will write before any packets hit the wire.
        /// 
        /// Important note: you should write out all your data in largest-to-smallest types! E.g. write out
        /// an int before a short before a byte. This constraint exists because XNA doesn't allow
        /// byte-aligned types! Something like writer.Write(int, 3) is not possible. It will
        /// just take one whole byte.
        /// </summary>
        /// <param name="writer">the writer to use to write the data</param>
        /// <returns>true to indicate that writing was successful, or false to indicate an error</returns>
        bool writeTransferRecord(PacketWriter writer);
        
        /// <summary>
        /// The network system calls this function to read a bit of information from the
        /// network. It may be called multiple times back-to-back if multiple packets have 
        /// arrived since the last update.
        /// 
        /// Important note: you should read out all your data in largest-to-smallest types! E.g. read out
        /// an int before a short before a byte. This constraint exists because XNA doesn't allow
        /// byte-aligned types! Something like writer.Write(int, 3) is not possible. It will
        /// just take one whole byte.
        /// </summary>
        /// <param name="reader">the reader to use to recover the data</param>
        /// <returns>true to indicate the reader got all it needed, or false to indicate an error</returns>
        bool readTransferRecord(PacketReader reader);

    }
}
