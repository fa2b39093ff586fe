/*
 * Contract for parsing one section body, given as an array of text lines.
 */
using System;

namespace PMod.Save
{
public interface LegacySaveSectionManager
{
    void LegacyParseSectionBody(String[] bodyLines);
}
}
