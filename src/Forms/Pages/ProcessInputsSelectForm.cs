namespace MyVision.Forms.Pages
{
    // TODO(issue 4): choose the source of each input of a step.
    public class ProcessInputsSelectForm : Form
    {
        public ProcessInputsSelectForm(string processName, ProcessRunBll processRunBll)
        {
        }
    }
}
