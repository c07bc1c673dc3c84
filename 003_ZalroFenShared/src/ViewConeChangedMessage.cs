/*
 * Carries a view cone as seven message values: x, y, z, dx, dy, dz and a field-of-view angle. Each
 * is stored as double.ToString text and parsed again on every property read, so malformed text
 * throws only when a getter is called.
 */
namespace ZalroFen.Shared {
    public class ViewConeChangedMessage : Message {

        public ViewConeChangedMessage(double x, double y, double z, 
            double dx, double dy, double dz, double fovAngle) :
            base(MessageType.ViewConeChanged) {
            // ToString here and double.Parse in the getters both follow the current culture, so
            // both ends need the same number format for values to round-trip.
            SetValue("x", x.ToString());
            SetValue("y", y.ToString());
            SetValue("z", z.ToString());
            SetValue("dx", dx.ToString());
            SetValue("dy", dy.ToString());
            SetValue("dz", dz.ToString());
            SetValue("fov", fovAngle.ToString());
        }

        public ViewConeChangedMessage(Message message) :
            base(message) {
        }

        public double X {
            get {
                return double.Parse(GetValue("x"));
            }
        }

        public double Y {
            get {
                return double.Parse(GetValue("y"));
            }
        }

        public double Z {
            get {
                return double.Parse(GetValue("z"));
            }
        }

        public double dX {
            get {
                return double.Parse(GetValue("dx"));
            }
        }

        public double dY {
            get {
                return double.Parse(GetValue("dy"));
            }
        }

        public double dZ {
            get {
                return double.Parse(GetValue("dz"));
            }
        }

        public double FOVAngle {
            get {
                return double.Parse(GetValue("fov"));
            }
        }


    }

}
