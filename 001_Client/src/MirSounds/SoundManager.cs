using System.Collections.Generic;
using SlimDX.DirectSound;

namespace Client.MirSounds
{
    public static class SoundManager
    {
        public static DirectSound Device;

        private static readonly List<ISoundLibrary> Sounds = new List<ISoundLibrary>();

        /// <summary>
        /// Settings.Volume (0 to 100) in DirectSound's hundredths of a decibel: 100 is 0, 1 is -2970
        /// and 0 is silence.
        /// </summary>
        public static int Vol => Settings.Volume == 0 ? -10000 : (Settings.Volume - 100) * 30;

        public static void Create()
        {
            Device = new DirectSound();
            if (Program.Form != null)
                Device.SetCooperativeLevel(Program.Form.Handle, CooperativeLevel.Normal);
        }

        /// <summary>
        /// Replays the sound made earlier for this index; else makes it (a new WavLibrary starts at
        /// once). Without a device or a Sound\ file the sound is a silent NullLibrary.
        /// </summary>
        public static void PlaySound(int index, bool loop = false)
        {
            string fileName = SoundList.GetFileName(index);
            if (fileName == null) return;

            ISoundLibrary sound = Sounds.Find(x => x.Index == index);
            if (sound != null)
            {
                sound.Play();
                return;
            }

            sound = Device == null ? null : WavLibrary.TryCreate(index, fileName, loop);
            Sounds.Add(sound ?? new NullLibrary(index, fileName, loop));
        }
    }
}
