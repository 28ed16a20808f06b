/*
 * Defines the three states a point on a Go board can take.
 */
namespace Go
{
    public enum Content {
        Empty,
        Black,
        White
    }
}
