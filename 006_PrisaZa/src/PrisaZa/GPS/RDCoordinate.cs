/*
 * Plain holder for an X/Y pair in public mutable fields.
 */
namespace PrisaZa.GPS {
    public class RDCoordinate {
        public double X;
        public double Y;
    }
}
