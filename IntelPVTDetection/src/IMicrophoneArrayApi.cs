/*
 * Declares the microphone array query that DetectionEngine.MicrophoneArrayApi answers: the audio
 * capture endpoints with their kernel-streaming node type, read from Windows or replayed from a
 * simulation file.
 */
using System.Collections.Generic;

namespace Intel.PVT.Detection
{
    public interface IMicrophoneArrayApi
    {
        List<MicrophoneArrayDevice> GetMicrophoneArrays();
    }
}
