/*
 * Holds one tick's shoulder-button and B state, with a held flag and a separate press flag for
 * each of the four shoulder buttons. TickInput stores these booleans in its two-byte flag word.
 */
using System;
using System.Collections.Generic;

namespace PMod.Recording {

public struct TriggerInput {

    public bool l1; // 1 byte
    public bool l2; // 1 byte
    public bool r1; // 1 byte
    public bool r2; // 1 byte
    public bool l1Press; // 1 byte
    public bool l2Press; // 1 byte
    public bool r1Press; // 1 byte
    public bool r2Press; // 1 byte

    public bool b; // 1 byte

    /// <summary>
    /// Two bytes, the width of the flag word in which TickInput stores these booleans alongside the
    /// stick-click bits.
    /// </summary>
    public const int BYTES = 2;

    /// <summary>
    /// The four ...Down arguments set l1, l2, r1 and r2 in that order. The four ...IsDown arguments
    /// set the matching Press fields.
    /// </summary>
    public TriggerInput(bool triggerLeft1Down, bool triggerLeft2Down, bool triggerRight1Down, bool triggerRight2Down, bool triggerLeft1IsDown, bool triggerLeft2IsDown, bool triggerRight1IsDown, bool triggerRight2IsDown, bool triggerBDown) {
        this.l1 = triggerLeft1Down;
        this.l2 = triggerLeft2Down;
        this.r1 = triggerRight1Down;
        this.r2 = triggerRight2Down;

        this.l1Press = triggerLeft1IsDown;
        this.l2Press = triggerLeft2IsDown;
        this.r1Press = triggerRight1IsDown;
        this.r2Press = triggerRight2IsDown;

        this.b = triggerBDown;
    }

    /// <summary>
    /// True if any of the nine flags is set, press flags and b included.
    /// </summary>
    public bool AnyDown() {
        return l1 || l2 || r1 || r2 || l1Press || l2Press || r1Press || r2Press || b;
    }

    /// <summary>
    /// Lists only the eight shoulder flags, joined by commas. b is not printed, so an input with
    /// only b set gives an empty string.
    /// </summary>
    public override string ToString() {
        var sTokens = new List<String>();
        if(l1) sTokens.Add("l1");
        if(l2) sTokens.Add("l2");
        if(r1) sTokens.Add("r1");
        if(r2) sTokens.Add("r2");

        if(l1Press) sTokens.Add("l1_down");
        if(l2Press) sTokens.Add("l2_down");
        if(r1Press) sTokens.Add("r1_down");
        if(r2Press) sTokens.Add("r2_down");
        
        return String.Join(",", sTokens.ToArray());
    }

    /// <summary>
    /// Compares all nine flags field by field.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj == null || !this.GetType().Equals(obj.GetType())) {
            return false;
        } else {
            var other = (TriggerInput)obj;
            return 
                l1 == other.l1 &&
                l2 == other.l2 &&
                r1 == other.r1 &&
                r2 == other.r2 &&

                l1Press == other.l1Press &&
                l2Press == other.l2Press &&
                r1Press == other.r1Press &&
                r2Press == other.r2Press &&

                b == other.b
                ;
        }
    }
}


}
