/*
 * Shared enumerations; DrumType's order Unknown, Circle, Cross matches TypeIndex 0, 1 and 2, and
 * each MusicType value equals its length number.
 */
namespace raldalia
{
    public enum DrumType
    {
        Unknown, Circle, Cross
    }

    public enum MusicClef
    {
        clefG, clefF
    };

    public enum MusicType
    {
        length1 = 1,
        length2 = 2,
        length4 = 4,
        length8 = 8,
        length16 = 16,
        length32 = 32,
        length64 = 64
    };

    public enum MusicAccidental
    {
        accidentalSharp,
        accidentalFlat,
        accidentalNatural,
        accidentalNone
    };


}
