/*
 * A rest: a component with no data beyond the base fields.
 */
namespace raldalia
{
    public class MusicRest : MusicComponent
    {
        public MusicRest()
        {
        }

        public MusicRest(MusicRest copy_from)
            : base(copy_from)
        {
        }
    }
}
