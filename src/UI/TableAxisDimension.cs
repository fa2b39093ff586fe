/*
 * Exposes an axis as an index count plus an optional size per index, null meaning no size.
 */
using System;

namespace PMod.UI
{
 public interface TableAxisDimension
 {
     Nullable<float> GetSizeAt(Int32 index);
     Int32 GetNumIndices();
 }
}
