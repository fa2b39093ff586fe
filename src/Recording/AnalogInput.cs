/*
 * Holds one tick's analog stick state: four signed stick axes, plus a click flag and a separate
 * press flag for each stick. TickInput packs the axes into its first four bytes and the four click
 * flags into its flag word.
 */
using System;

namespace PMod.Recording {

public struct AnalogInput {

    public sbyte lsX; // 1 byte
    public sbyte lsY; // 1 byte
    public sbyte rsX; // 1 byte
    public sbyte rsY; // 1 byte

    public bool l3; // 1 byte
    public bool r3; // 1 byte

    public bool l3Press; // 1 byte
    public bool r3Press; // 1 byte

    public AnalogInput(
                        sbyte lsX, sbyte lsY,
                        sbyte rsX, sbyte rsY,
                        bool l3, bool r3,
                        bool l3Press, bool r3Press
                    ) {
        this.lsX = lsX;
        this.lsY = lsY;
        this.rsX = rsX;
        this.rsY = rsY;

        this.l3 = l3;
        this.r3 = r3;

        this.l3Press = l3Press;
        this.r3Press = r3Press;
    }

    /// <summary>
    /// Prints only the four axes, so inputs that differ only in click flags print the same.
    /// </summary>
    public override string ToString() {
        return String.Format("l=({0},{1}) r=({2},{3})", lsX, lsY, rsX, rsY);
    }

    /// <summary>
    /// Compares all eight fields, including the click and press flags.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj == null || !this.GetType().Equals(obj.GetType())) {
            return false;
        } else {
            var other = (AnalogInput)obj;
            return 
                lsX == other.lsX && lsY == other.lsY &&
                rsX == other.rsX && rsY == other.rsY &&
                l3 == other.l3 && r3 == other.r3 &&
                l3Press == other.l3Press &&
                r3Press == other.r3Press
                ;
        }
    }
}


}
