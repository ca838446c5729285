/*
 * Hands out sequence numbers counting up from zero and wrapping to zero after the maximum given at
 * construction; a spin lock gives concurrent callers distinct values.
 */
using System.Threading;

namespace ElroRia
{
    internal class SequenceManager
    {
        public SequenceManager(int maxValue)
        {
            maxAllowed = maxValue;
        }
        private readonly int maxAllowed;
        private int currentValue;
        private int previousValue;
        private SpinLock mySpin;
        public int GetSequence()
        {
            var gotLock = false;
            int sequence;
            try
            {
                mySpin.Enter(ref gotLock);

                // Taken inside the lock; previousValue may change once it is released.
                sequence = previousValue = currentValue;
                currentValue++;
                // With a maximum of 255, the call that returns 255 resets the counter, so the next
                // call returns 0.
                if (currentValue > maxAllowed) currentValue = 0;
            }
            finally
            {
                if (gotLock) mySpin.Exit();
            }
            return sequence;
        }

        public int GetPrevious()
        {
            return previousValue;
        }
    }
}
