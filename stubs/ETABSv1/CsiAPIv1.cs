// Stand-in for the CSI API (CsiAPIv1): the ETABS API under the name CSI's newer programs register
// it with. It is the same API, so this stand-in shares everything with ETABSv1: its Helper reaches
// the same running instance.
namespace CsiAPIv1;

public class Helper : ETABSv1.Helper
{
}
