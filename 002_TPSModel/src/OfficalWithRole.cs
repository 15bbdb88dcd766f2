/*
 * An official as engaged in one competition, with the role read from the Wr or Fo file. Id and
 * EventId are the official's record and competition ids at the WDSF service, set when it is sent.
 */
namespace TPSModel
{
    public class OfficalWithRole
    {
        public Offical Offical { get; set; }

        public string Role { get; set; }

        public int Id { get; set; }

        public int EventId { get; set; }
    }
}
