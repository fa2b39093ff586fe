/*
 * Holds a rendered string alongside the raw object value it is kept with.
 */
using System;

namespace PMod.UI
{
internal struct TableValue
{
    public String rendered;
    public System.Object value;
}
}
