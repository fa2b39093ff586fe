using System;

namespace PMod {
    public static class ArrayExtensions {
        // Kept apart from the engine's Random, whose state the game's own randomness uses.
        private static readonly Random random = new Random();

        /// <summary>
        /// A random element of a non-empty array.
        /// </summary>
        public static T Sample<T>(this T[] array) {
            if (array.Length == 0) {
                throw new InvalidOperationException("cannot sample an empty array");
            }
            return array[random.Next(array.Length)];
        }
    }
}
