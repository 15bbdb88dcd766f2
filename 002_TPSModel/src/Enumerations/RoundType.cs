/*
 * Kind of a round as Competition.LoadData builds it: qualification rounds from the V1 and Z files,
 * the redance from the V2 file, and the final from the start list.
 */
namespace TPSModel.Enumerations
{
    public enum RoundType
    {
        Qualification,
        Redance,
        Final
    }
}
