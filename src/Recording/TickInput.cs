/*
 * Packs one tick's controller state and game time into a fixed 10-byte record and unpacks it
 * again. Bytes 0 to 3 hold the four stick axes. Bytes 4 and 5 hold a 16-bit flag word that
 * FlagsToShort builds from the trigger and stick-click booleans. Bytes 6 to 9 hold the game time.
 * Both multi-byte fields use BitConverter's machine byte order. RecordingDataBody concatenates
 * these records to store a run's inputs.
 */
using System;

namespace PMod.Recording {

public struct TickInput {

    public AnalogInput analog;
    public TriggerInput trigger;
    public int gameTime;

    /// <summary>
    /// Byte positions within one record; FLAGS spans 4 and 5 and GAMETIME spans 6 to 9.
    /// </summary>
    private enum OFFSETS {
        LSX=0, LSY=1, RSX=2, RSY=3,
        FLAGS=4, // 2 bytes
        GAMETIME=6, // 4 bytes
    }

    /// <summary>
    /// Equals the end of the last field: GAMETIME offset 6 plus 4 bytes.
    /// </summary>
    public const int WIDTH = 10;

    /// <summary>
    /// Thirteen single-bit masks from 0x1 to 0x1000; the bits above 0x1000 are always written as
    /// zero.
    /// </summary>
    private enum FLAGS {
        L1=0x1, L1_PRESS=0x2,
        L2=0x4, L2_PRESS=0x8,
        R1=0x10, R1_PRESS=0x20,
        R2=0x40, R2_PRESS=0x80,
        L3=0x100, L3_PRESS=0x200,
        R3=0x400, R3_PRESS=0x800,
        B=0x1000, 
    }

    public short FlagsToShort() {
        short flags = 0;
        if(trigger.l1) flags |= (short)FLAGS.L1;
        if(trigger.l1Press) flags |= (short)FLAGS.L1_PRESS;
        if(trigger.l2) flags |= (short)FLAGS.L2;
        if(trigger.l2Press) flags |= (short)FLAGS.L2_PRESS;
        if(trigger.r1) flags |= (short)FLAGS.R1;
        if(trigger.r1Press) flags |= (short)FLAGS.R1_PRESS;
        if(trigger.r2) flags |= (short)FLAGS.R2;
        if(trigger.r2Press) flags |= (short)FLAGS.R2_PRESS;

        if(analog.l3) flags |= (short)FLAGS.L3;
        if(analog.l3Press) flags |= (short)FLAGS.L3_PRESS;
        if(analog.r3) flags |= (short)FLAGS.R3;
        if(analog.r3Press) flags |= (short)FLAGS.R3_PRESS;

        if(trigger.b) flags |= (short)FLAGS.B;
        return flags;
    }

    public byte[] Serialize() {
        byte[] bytes = new byte[WIDTH];
        // The sbyte-to-byte cast keeps the bit pattern, so an axis of -1 is stored as 255 and read
        // back as -1.
        bytes[(int)OFFSETS.LSX] = (byte)analog.lsX;
        bytes[(int)OFFSETS.LSY] = (byte)analog.lsY;
        bytes[(int)OFFSETS.RSX] = (byte)analog.rsX;
        bytes[(int)OFFSETS.RSY] = (byte)analog.rsY;
        BitConverter.GetBytes(FlagsToShort()).CopyTo(bytes, (int)OFFSETS.FLAGS);
        BitConverter.GetBytes(gameTime).CopyTo(bytes, (int)OFFSETS.GAMETIME);
        return bytes;
    }

    /// <summary>
    /// Gives 80 characters for a record, eight zero-padded bits per byte in array order.
    /// </summary>
    public string ToBinaryString() {
        var str = "";
        foreach(var b in Serialize()) {
            str += Convert.ToString(b, 2).PadLeft(8, '0');
        }
        return str;
    }

    /// <summary>
    /// Reads WIDTH bytes from startOffset, so bytes must hold at least startOffset + 10 entries.
    /// </summary>
    public static TickInput Deserialize(byte[] bytes, int startOffset) {
        var trigger = new TriggerInput();
        var analog = new AnalogInput() {
            lsX = (sbyte)bytes[startOffset + (int)OFFSETS.LSX],
            lsY = (sbyte)bytes[startOffset + (int)OFFSETS.LSY],
            rsX = (sbyte)bytes[startOffset + (int)OFFSETS.RSX],
            rsY = (sbyte)bytes[startOffset + (int)OFFSETS.RSY],
        };
        // The > 0 tests work because every flag bit is below the sign bit 0x8000, so a set bit
        // always gives a positive result.
        var flags = BitConverter.ToInt16(bytes, startOffset + (int)OFFSETS.FLAGS);
        if((flags & (short)FLAGS.L1) > 0) trigger.l1 = true;
        if((flags & (short)FLAGS.L1_PRESS) > 0) trigger.l1Press = true;
        if((flags & (short)FLAGS.L2) > 0) trigger.l2 = true;
        if((flags & (short)FLAGS.L2_PRESS) > 0) trigger.l2Press = true;
        if((flags & (short)FLAGS.R1) > 0) trigger.r1 = true;
        if((flags & (short)FLAGS.R1_PRESS) > 0) trigger.r1Press = true;
        if((flags & (short)FLAGS.R2) > 0) trigger.r2 = true;
        if((flags & (short)FLAGS.R2_PRESS) > 0) trigger.r2Press = true;
        if((flags & (short)FLAGS.B) > 0) trigger.b = true;

        if((flags & (short)FLAGS.L3) > 0) analog.l3 = true;
        if((flags & (short)FLAGS.L3_PRESS) > 0) analog.l3Press = true;
        if((flags & (short)FLAGS.R3) > 0) analog.r3 = true;
        if((flags & (short)FLAGS.R3_PRESS) > 0) analog.r3Press = true;

        var gameTime = BitConverter.ToInt32(bytes, startOffset + (int)OFFSETS.GAMETIME);
        return new TickInput() { analog = analog, trigger = trigger, gameTime = gameTime };
    }

    public override string ToString() {
        return String.Format("analog:{0}\ttrigger:{1}\tgametime:{2}", analog, trigger, gameTime);
    }

}

}
