namespace ExecuteMACROParameterfile.My
{
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System.ComponentModel;

    [StandardModule]
    [HideModuleName]
    [GeneratedCode("MyTemplate", "8.0.0.0")]
    internal static class MyProject
    {
        private static readonly MyComputer m_Computer = new MyComputer();

        private static readonly MyApplication m_Application = new MyApplication();

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static MyComputer Computer
        {
            [DebuggerHidden]
            get
            {
                return m_Computer;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static MyApplication Application
        {
            [DebuggerHidden]
            get
            {
                return m_Application;
            }
        }
    }
}
