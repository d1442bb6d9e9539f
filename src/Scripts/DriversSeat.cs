/// <summary>
/// A Seat subtype that declares no members of its own.
/// </summary>
public class DriversSeat : Seat
{
}
