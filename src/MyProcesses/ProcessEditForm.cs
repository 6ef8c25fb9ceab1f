namespace MyProcesses
{
    // TODO(issue 4): edit a step's inputs and outputs (and a script), save to path.
    public class ProcessEditForm : Form
    {
        public bool hasChanged = false;

        public ProcessEditForm(IProcess process, string path)
        {
        }
    }
}
