/*
 * Serializes client requests for talent dialogs and saves, path switching and unlocking, pulse
 * colours and chat bubble appearance. Each class derives from Packet, returns its ClientPacketIds
 * value as Index, and reads its fields in the order it writes them. Most payloads are a few
 * fixed-width bytes or ints, and none contain strings.
 */
using System.IO;

namespace ClientPackets
{
    public sealed class OpenUltimateTalentDialog : Packet
    {
        public override short Index => (short)ClientPacketIds.OpenUltimateTalentDialog;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// A 3-byte body: action, talent id and target level, each one unsigned byte from 0 to 255.
    /// </summary>
    public sealed class SaveUltimateTalents : Packet
    {
        public byte ActionType;
        public byte TalentId;
        public byte BaseLevelTarget;

        public override short Index => (short)ClientPacketIds.SaveUltimateTalents;

        protected override void ReadPacket(BinaryReader reader)
        {
            ActionType = reader.ReadByte();
            TalentId = reader.ReadByte();
            BaseLevelTarget = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ActionType);
            writer.Write(TalentId);
            writer.Write(BaseLevelTarget);
        }
    }

    public sealed class SwitchUltimatePath : Packet
    {
        public byte NewPath;

        public override short Index => (short)ClientPacketIds.SwitchUltimatePath;

        protected override void ReadPacket(BinaryReader reader)
        {
            NewPath = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(NewPath);
        }
    }

    /// <summary>
    /// All three fields are always sent, 9 bytes in all, whether or not UseCustom is set. The
    /// receiver alone decides which of ColourArgb and PresetIndex applies.
    /// </summary>
    public sealed class SetUltimatePulseColour : Packet
    {
        public bool UseCustom;
        /// <summary>
        /// A colour packed into one signed 32-bit int, so values with the top bit set arrive
        /// negative.
        /// </summary>
        public int ColourArgb;
        public int PresetIndex;

        public override short Index => (short)ClientPacketIds.SetUltimatePulseColour;

        protected override void ReadPacket(BinaryReader reader)
        {
            UseCustom = reader.ReadBoolean();
            ColourArgb = reader.ReadInt32();
            PresetIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(UseCustom);
            writer.Write(ColourArgb);
            writer.Write(PresetIndex);
        }
    }

    public sealed class RequestUltimatePreview : Packet
    {
        public override short Index => (short)ClientPacketIds.RequestUltimatePreview;

        protected override void ReadPacket(BinaryReader reader) { }
        protected override void WritePacket(BinaryWriter writer) { }
    }

    /// <summary>
    /// Two bytes, path then tier. Swapping their order in one method but not the other would swap
    /// their meanings.
    /// </summary>
    public sealed class UnlockUltimateTier : Packet
    {
        public byte Path;
        public byte Tier;

        public override short Index => (short)ClientPacketIds.UnlockUltimateTier;

        protected override void ReadPacket(BinaryReader reader)
        {
            Path = reader.ReadByte();
            Tier = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Path);
            writer.Write(Tier);
        }
    }

    public sealed class ActivateUltimatePath : Packet
    {
        public byte Path;

        public override short Index => (short)ClientPacketIds.ActivateUltimatePath;

        protected override void ReadPacket(BinaryReader reader)
        {
            Path = reader.ReadByte();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(Path);
        }
    }

    /// <summary>
    /// Sends the colour as one 4-byte signed int.
    /// </summary>
    public sealed class ChangeChatBubbleColour : Packet
    {
        public int ColourArgb;

        public override short Index => (short)ClientPacketIds.ChangeChatBubbleColour;

        protected override void ReadPacket(BinaryReader reader)
        {
            ColourArgb = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(ColourArgb);
        }
    }

    /// <summary>
    /// Sends the index as a 4-byte signed int, with no range check.
    /// </summary>
    public sealed class ChangeChatBubbleAvatar : Packet
    {
        public int AvatarIndex;

        public override short Index => (short)ClientPacketIds.ChangeChatBubbleAvatar;

        protected override void ReadPacket(BinaryReader reader)
        {
            AvatarIndex = reader.ReadInt32();
        }

        protected override void WritePacket(BinaryWriter writer)
        {
            writer.Write(AvatarIndex);
        }
    }
}
