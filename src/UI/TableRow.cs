/*
 * Pairs a Guid identifier with an array of TableValue entries.
 */
using System;

namespace PMod.UI {
    internal class TableRow {
        public Guid id;
        public TableValue[] values;
    }
}
