// Stand-in for Lleap.Ui.Base (more of LleapBaseWindow): the start-up hooks FensaRel's defib header window
// overrides. Working replacement (logic): the base window has nothing to start or set up, so both hooks are empty.
namespace Lleap.Ui.Base.Bases.Windows
{
    public partial class LleapBaseWindow
    {
        public virtual void Startup()
        {
        }

        public virtual void SetupParameters()
        {
        }
    }
}
