/// <summary>
/// Carries a date as three separate integers, wsD, wsM and wsY, without range checks.
/// </summary>
public struct WsTarihFormat
{
    public int wsD;
    public int wsM;
    public int wsY;
}
