/*
 * Binds a Unity KeyCode to the macro string kept with it.
 */
using System;
using UnityEngine;

namespace PMod.Save
{
public struct MacroData
{
    public KeyCode key;
    public String macro;
}
}
