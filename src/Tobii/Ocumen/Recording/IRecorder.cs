/*
 * Defines the contract for recorders: each runs as an iterator that writes to a WorldWriter for
 * one user, stamped by a timestamp provider, with byte-backed image track identifiers.
 */
using System.Collections;

using Ocumen.Piglet;

namespace Tobii.Ocumen.Recording
{
    public enum ImageTrack : byte
    {
        EyeImages = 127, //0x7F, 0b01111111
        IdBuffer = 128, //0x80, 0b10000000
    }
    public interface IRecorder
    {
        IEnumerator Run(WorldWriter recorder, ulong userId, ITimestampProvider timestampProvider);

        void Destroy();
    }
    public interface ITimestampProvider
    {
        long GetTimestamp();
    }
}
