using System.Windows.Forms;


namespace DiverOffice.BL
{
}
