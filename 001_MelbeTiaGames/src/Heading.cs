/// <summary>
/// A facing heading in degrees, counter-clockwise from the positive x axis. Converts to and from
/// float, so it can stand wherever a heading is given in degrees.
/// </summary>
public struct Heading
{
    private readonly float degrees;

    public Heading(float degrees)
    {
        this.degrees = degrees;
    }

    public static implicit operator float(Heading heading)
    {
        return heading.degrees;
    }

    public static implicit operator Heading(float degrees)
    {
        return new Heading(degrees);
    }
}
