/*
 * Holds one parameter's metadata and its value as text. A value that begins with "0x" marks the
 * parameter as hexadecimal, and any real change of value clears UpToDate.
 */
using System;


namespace parameters
{
    public class HeadedParameter
    {
        string m_Value;

        public string Name; 
        public byte ParamType; 
        public UInt16 Length;

        public string Description;
        public string Protection;
        
        public Boolean Available;
        public Boolean UpToDate;
        public Boolean AsHexa;

        public HeadedParameter()
        {
            this.Name = "";
            this.ParamType = 0;
            this.Length = 0;
            this.Value = "";
            this.Description = "";
            this.Protection = "Internal";
            this.Available = false;
            this.UpToDate = false;
            this.AsHexa = false;
        }

        public string Value
        {
            get { return m_Value; }
            set
            {
                // AsHexa is recomputed on every assignment, even when the text is unchanged.
                // UpToDate is cleared only when the text really differs, so a caller that marks a
                // value current must do so after setting it.
                if ((value != null) && (value.StartsWith("0x")))
                    this.AsHexa = true;
                else
                    this.AsHexa = false;
                if (m_Value != value)
                {
                    m_Value = value;
                    this.UpToDate = false;
                }
            }
        }
    }
}
