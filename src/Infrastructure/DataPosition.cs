/*
 * Holds a start index and a length; the private setters fix both at construction.
 */
namespace AmpMonitor.Infrastructure
{
  // Data offset and length
  public class DataPosition
  {
    public DataPosition(int startIndex, int length)
    {
      StartIndex = startIndex;
      Length = length;
    }

    public int StartIndex { get; private set; }

    public int Length { get; private set; }
  }
}
