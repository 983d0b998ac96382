/*
 * Holds an IPv4 address, a subnet mask and a gateway, each as four separate integer octets. IP,
 * Mask and Gate join the matching four fields with dots into dotted-decimal text. The setters
 * store any int without range checks.
 */
namespace BraneRio
{
    public class Ip_Info
    {
        /// <summary>
        /// The octets run left to right, so ip1 is the first number in the dotted string.
        /// </summary>
        private int ip1;
        private int ip2;
        private int ip3;
        private int ip4;

        private int mask1;
        private int mask2;
        private int mask3;
        private int mask4;

        private int gate1;
        private int gate2;
        private int gate3;
        private int gate4;

        public int Ip1
        {
            get { return ip1; }
            set { ip1 = value; }
        }

        public int Ip2
        {
            get { return ip2; }
            set { ip2 = value; }
        }

        public int Ip3
        {
            get { return ip3; }
            set { ip3 = value; }
        }

        public int Ip4
        {
            get { return ip4; }
            set { ip4 = value; }
        }

        public int Mask1
        {
            get { return mask1; }
            set { mask1 = value; }
        }

        public int Mask2
        {
            get { return mask2; }
            set { mask2 = value; }
        }

        public int Mask3
        {
            get { return mask3; }
            set { mask3 = value; }
        }

        public int Mask4
        {
            get { return mask4; }
            set { mask4 = value; }
        }

        public int Gate1
        {
            get { return gate1; }
            set { gate1 = value; }
        }

        public int Gate2
        {
            get { return gate2; }
            set { gate2 = value; }
        }

        public int Gate3
        {
            get { return gate3; }
            set { gate3 = value; }
        }

        public int Gate4
        {
            get { return gate4; }
            set { gate4 = value; }
        }

        public string IP()
        {
            string ipstring = null;
            ipstring = ip1.ToString() + "." + ip2.ToString() + "." + ip3.ToString() + "." + ip4.ToString();

            return ipstring;
        }

        /// <summary>
        /// Joins mask1..mask4 the same way IP joins the address octets.
        /// </summary>
        public string Mask()
        {
            string maskstring = null;
            maskstring = mask1.ToString() + "." + mask2.ToString() + "." + mask3.ToString() + "." + mask4.ToString();

            return maskstring;
        }

        public string Gate()
        {
            string gatestring = null;
            gatestring = gate1.ToString() + "." + gate2.ToString() + "." + gate3.ToString() + "." + gate4.ToString();

            return gatestring;
        }
    }
}
