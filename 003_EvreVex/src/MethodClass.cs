/*
 * Method classes read from library XML; NotSet (zero) marks unrecognised classification text.
 */
namespace EvreVex;

public enum MethodClass
{
    NotSet = 0,
    Place = 1,
    Bob = 2,
    SlowCourse = 3,
    TrebleBob = 4,
    Delight = 5,
    Surprise = 6,
    Alliance = 7,
    TreblePlace = 8,
    Hybrid = 9,
}
