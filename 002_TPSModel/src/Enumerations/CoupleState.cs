/*
 * Attendance state of a competitor, read from and written to field 6 of the start list as "-",
 * "E" and "F".
 */
namespace TPSModel.Enumerations
{
    public enum CoupleState
    {
        Dancing,
        Excused,
        Missing
    }
}
