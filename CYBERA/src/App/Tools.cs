/*
 * Only integer constants: a timeout, buffer length and delay in one class, two batch sizes in
 * another.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace App
{
    class TimingLimits
    {
        public const int DefaultTimeout = 60;
        public const int MaxBufferLength = 250;
        public const int ShortDelay = 30;
    }

    class BatchLimits
    {
        public const int SmallBatchSize = 50;
        public const int LargeBatchSize = 500;
    }
}
