/*
 * Defines value-type records for rectangular areas on a row/column grid, each with an ID, corner
 * coordinates R0, C0, R1, C1 and state bytes. The two region structs also have a static
 * PropertyList of field names and a getValueByName method. That method matches a name against the
 * list and returns the field widened to uint, so callers can read a field chosen by a string.
 * PalmRegion_v2 adds a derived box area and links validity to its ID. PalmCluster and PalmWater
 * hold only the ID, corners and a state byte.
 */
namespace pelrevan
{
    /// <summary>
    /// Corners and counters are bytes, so each is limited to 0 through 255, while Area, Energy, LTV
    /// and Time are ushort; IsValid here is a plain stored flag with no link to ID, and a default
    /// instance reads false.
    /// </summary>
    public struct PalmRegion_v1
    {
        //0. ID
        private byte m_ID;
        public byte ID
        {
            set { m_ID = value; }
            get { return m_ID; }
        }//public

        //1. R0
        private byte m_R0;
        public byte R0
        {
            set { m_R0 = value; }
            get { return m_R0; }
        }//public


        //2. C0	
        private byte m_C0;
        public byte C0
        {
            set { m_C0 = value; }
            get { return m_C0; }
        }//public


        //3. R1
        private byte m_R1;
        public byte R1
        {
            set { m_R1 = value; }
            get { return m_R1; }
        }//public

        //4. C1
        private byte m_C1;
        public byte C1
        {
            set { m_C1 = value; }
            get { return m_C1; }
        }//public


        //5. nPk
        private byte m_nPk;
        public byte nPk
        {
            set { m_nPk = value; }
            get { return m_nPk; }
        }//public


        //6. Area
        private ushort m_Area;
        public ushort Area
        {
            set { m_Area = value; }
            get { return m_Area; }
        }//public


        //7. Energy
        private ushort m_Energy;
        public ushort Energy
        {
            set
            {
                m_Energy = value;
            }
            get { return m_Energy; }
        }//public

        //8. LTV		
        private ushort m_LTV;
        public ushort LTV
        {
            set
            {
                m_LTV = value;
            }
            get { return m_LTV; }
        }//public

        //9. Time
        private ushort m_Time;
        public ushort Time
        {
            set { m_Time = value; }
            get { return m_Time; }
        }//public

        //10. LTVState
        private byte m_LTVState;
        public byte LTVState
        {
            set { m_LTVState = value; }
            get { return m_LTVState; }
        }//public

        //11. DecisionPointState
        private byte m_DecisionPointState;
        public byte DecisionPointState
        {
            set { m_DecisionPointState = value; }
            get { return m_DecisionPointState; }
        }//public

        //12. PalmDetectionState
        private byte m_PalmDetectionState;
        public byte PalmDetectionState
        {
            set { m_PalmDetectionState = value; }
            get { return m_PalmDetectionState; }
        }//public

        //13. PalmRejectionState
        private byte m_PalmRejectionState;
        public byte PalmRejectionState
        {
            set { m_PalmRejectionState = value; }
            get { return m_PalmRejectionState; }
        }//public


        //14. IsValid  0/bFalse or 1/bTrue.
        private bool m_IsValid;
        public bool IsValid
        {
            get { return m_IsValid; }
            set { m_IsValid = value; }
        }//public

        /// <summary>
        /// Entry order follows the numbered field comments 0 to 13 and leaves out IsValid;
        /// getValueByName looks entries up by index, so reordering or inserting names changes which
        /// field a given name returns.
        /// </summary>
        public static string[] PropertyList = 
        {
            "ID",
            "R0",
            "C0",	    
            "R1",
            "C1",
            "nPk",
            "Area",
            "Energy",
            "LTV",
            "Time",
            "LTVState",
            "DecisionPointState",
            "PalmDetectionState",
            "PalmRejectionState"
            
        };//public static string
        

        /// <summary>
        /// Compares p_Name with each PropertyList entry and copies the matching field into a uint;
        /// any name with no match, including "ID", "IsValid", null or a misspelling, returns ID.
        /// The check order does not affect the result while the entries stay distinct. Example:
        /// "Energy" equals PropertyList[7], so Energy is returned.
        /// </summary>
        public uint getValueByName(string p_Name)
        {

            uint tmpVal =0;
            
            if (p_Name == PropertyList[1]) 
            {tmpVal=this.R0;}
            else if (p_Name == PropertyList[2])
            {tmpVal=this.C0;}
            else if (p_Name == PropertyList[3])
            {tmpVal=this.R1;}
            else if (p_Name == PropertyList[4])
            {tmpVal=this.C1;}
            else if (p_Name == PropertyList[6])
            {tmpVal=this.Area;}
            else if (p_Name == PropertyList[11])
            {tmpVal=this.DecisionPointState;}
            else if (p_Name == PropertyList[7])
            {tmpVal=this.Energy;}
            else if(p_Name == PropertyList[8])
            {tmpVal=this.LTV;}
            else if (p_Name == PropertyList[10])
            {tmpVal=this.LTVState;}
            else if (p_Name == PropertyList[5])
            {tmpVal=this.nPk;}
            else if (p_Name == PropertyList[12])
            {tmpVal=this.PalmDetectionState;}
            else if (p_Name == PropertyList[13])
            {tmpVal=this.PalmRejectionState;}
            else if (p_Name == PropertyList[9])
            {tmpVal=this.Time;}
            else
            {tmpVal=this.ID;}

            return tmpVal;
        }//public

    };//public


    /// <summary>
    /// Unlike v1, the corners are ushort, a single State byte replaces the separate state fields,
    /// and validity depends on ID.
    /// </summary>
    public struct PalmRegion_v2
    {
        //0. ID
        private byte m_ID;
        public byte ID
        {
            // Setting ID also rewrites the validity flag: a nonzero ID sets it true and zero sets
            // it false. To mark a region invalid, set IsValid to false after assigning ID, because
            // a later ID assignment overwrites the flag.
            set
            {
                m_ID = value;
                if (m_ID == 0)
                {   m_IsValid = false;  }
                else
                {
                    m_IsValid = true;
                }//if
            }
            get { return m_ID; }
        }//public

        //1. R0
        private ushort m_R0;
        public ushort R0
        {
            set { m_R0 = value; }
            get { return m_R0; }
        }//public


        //2. C0	
        private ushort m_C0;
        public ushort C0
        {
            set { m_C0 = value; }
            get { return m_C0; }
        }//public


        //3. R1
        private ushort m_R1;
        public ushort R1
        {
            set { m_R1 = value; }
            get { return m_R1; }
        }//public

        //4. C1
        private ushort m_C1;
        public ushort C1
        {
            set { m_C1 = value; }
            get { return m_C1; }
        }//public


        //5. State
        private byte m_State;
        public byte State
        {
            set { m_State = value; }
            get { return m_State; }
        }//public


        //6. Area
        private ushort m_Area;
        public ushort Area
        {
            set { m_Area = value; }
            get { return m_Area; }
        }//public

        //7. Box Area
        private uint m_BoxArea;//(R1-R0)*(C1-C0)
        /// <summary>
        /// Computed from the current corners on every read, with width R1 minus R0 and no plus one.
        /// Example: R0=10, R1=30, C0=5, C1=25 gives 20*20=400. The subtraction is done in uint, so
        /// the result only has meaning when R1&gt;=R0 and C1&gt;=C0.
        /// </summary>
        public uint BoxArea
        {
            get
            {
                return (m_R1 - (uint)m_R0) * (m_C1 - (uint)m_C0);
            }
        }//public

        //8. IsValid  0/bFalse or 1/bTrue.
        private bool m_IsValid;
        public bool IsValid
        {
            // Returns true only when ID is nonzero and the stored flag is true. A default instance
            // has ID 0 and reads false, and setting IsValid to true while ID is 0 still reads
            // false.
            get 
            {
                if (0 == (uint)m_ID)
                {   return false; }
                
                if (!m_IsValid)
                {   return false;   }
                
                return true; 
            }
            set { m_IsValid = value; }
        }//public

        /// <summary>
        /// BoxArea is included even though it is computed from the corners, so getValueByName can
        /// return it like a stored field.
        /// </summary>
        public static string[] PropertyList = 
        {
            "ID",
            "R0",
            "C0",	    
            "R1",
            "C1",
            "State",
            "Area",            
            "BoxArea"
            
        };//public static string


        /// <summary>
        /// Works the same way as the v1 lookup, with unmatched names falling back to ID. BoxArea is
        /// matched against a literal string rather than PropertyList[7], so renaming that list
        /// entry would not change this match.
        /// </summary>
        public uint getValueByName(string p_Name)
        {

            uint tmpVal = 0;

            if (p_Name == PropertyList[1])
            { tmpVal = this.R0; }
            else if (p_Name == PropertyList[2])
            { tmpVal = this.C0; }
            else if (p_Name == PropertyList[3])
            { tmpVal = this.R1; }
            else if (p_Name == PropertyList[4])
            { tmpVal = this.C1; }
            else if (p_Name == PropertyList[5])
            { tmpVal = this.State; }
            else if (p_Name == PropertyList[6])
            { tmpVal = this.Area; }
            else if (p_Name == "BoxArea")
            { tmpVal = this.BoxArea; }                        
            else
            { tmpVal = this.ID; }

            return tmpVal;
        }//public

    };//public

    /// <summary>
    /// Holds only an ID, ushort corners and a State byte, with no validity flag and no name lookup.
    /// </summary>
    public struct PalmCluster
    {
        private byte m_ID;
        public byte ID
        {
            set { m_ID = value; }
            get { return m_ID; }
        }//public

        //1. R0
        private ushort m_R0;
        public ushort R0
        {
            set { m_R0 = value; }
            get { return m_R0; }
        }//public


        //2. C0	
        private ushort m_C0;
        public ushort C0
        {
            set { m_C0 = value; }
            get { return m_C0; }
        }//public


        //3. R1
        private ushort m_R1;
        public ushort R1
        {
            set { m_R1 = value; }
            get { return m_R1; }
        }//public

        //4. C1
        private ushort m_C1;
        public ushort C1
        {
            set { m_C1 = value; }
            get { return m_C1; }
        }//public


        //5. State
        private byte m_State;
        public byte State
        {
            set { m_State = value; }
            get { return m_State; }
        }//public

    };//public struct 

    /// <summary>
    /// Has the same layout as PalmCluster but is a separate type, so the two cannot be assigned to
    /// each other without copying field by field.
    /// </summary>
    public struct PalmWater
    {
        private byte m_ID;
        public byte ID
        {
            set { m_ID = value; }
            get { return m_ID; }
        }//public

        //1. R0
        private ushort m_R0;
        public ushort R0
        {
            set { m_R0 = value; }
            get { return m_R0; }
        }//public


        //2. C0	
        private ushort m_C0;
        public ushort C0
        {
            set { m_C0 = value; }
            get { return m_C0; }
        }//public


        //3. R1
        private ushort m_R1;
        public ushort R1
        {
            set { m_R1 = value; }
            get { return m_R1; }
        }//public

        //4. C1
        private ushort m_C1;
        public ushort C1
        {
            set { m_C1 = value; }
            get { return m_C1; }
        }//public


        //5. State
        private byte m_State;
        public byte State
        {
            set { m_State = value; }
            get { return m_State; }
        }//public
        
    };//public struct 
}//namespace
