/*
 * Four slot positions numbered 0 to 3, visible only inside the assembly that declares them.
 */
namespace App { internal enum SlotIndex
{
Zero = 0,
One = 1,
Two = 2,
Three = 3
} }
