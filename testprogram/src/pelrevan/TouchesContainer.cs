/*
 * Holds touch samples and parameter descriptions as plain data. OneTouch is a value type carrying
 * one contact's coordinates, pressure, time, tip switch, collection number and a drawn flag.
 * TouchesContainer keeps an array of touches with a total, a capacity and a time stamp.
 * TimeAndTouches pairs such an array with a 64-bit counter. RandomAccessParameter keeps the texts,
 * numbers and value of one parameter, and tracks whether that value has been marked up to date
 * since it last changed.
 */
using System;

namespace pelrevan
{
    
    /// <summary>
    /// Being a struct, copying a touch out of an array yields a separate copy. To change a stored
    /// touch, write through the array element, as in touches[i].x = value.
    /// </summary>
    public struct OneTouch 
    {

        private float	m_x;			/*   x position */
        private float	m_y;           /*   y position */
        /// <summary>
        /// The unsigned coordinates are kept beside the float ones and set independently. Nothing
        /// here converts between them.
        /// </summary>
        private UInt16		m_xu;			/*   unsigned x */
        private UInt16		m_yu;			/*   unsigned y */
        private UInt16		m_z;			/*   pressure level */
        private UInt16		m_t;			/*   time    */
        private Boolean		m_tipsw;		/*   tip switch    */
        private Byte		m_ID;			/*   CollectionNumber   */
        private Boolean		m_drawn;		// this is to check whether the coordinates has been converted into the drawing domain


        #region Public Accessors
        public float x
        {
            get { return m_x; }
            set { m_x = value; }
        }

        public float y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public UInt16 xu
        {
            get { return m_xu; }
            set { m_xu = value; }
        }

        public UInt16 yu
        {
            get { return m_yu; }
            set { m_yu = value; }
        }

        public UInt16 z
        {
            get { return m_z; }
            set { m_z = value; }
        }

        public UInt16 t
        {
            get { return m_t; }
            set { m_t = value; }
        }

        public Boolean tipsw
        {
            get { return m_tipsw; }
            set { m_tipsw = value; }
        }

        public Byte ID
        {
            get { return m_ID; }
            // Assigning an ID, even the same one, clears drawn. A touch given a collection number
            // is therefore treated as not yet converted.
            set { 
                m_ID = value;
                m_drawn = false;
            }
        }

        public Boolean drawn
        {
            get { return m_drawn; }
            set { m_drawn = value; }
        }


        #endregion

    }

    /// <summary>
    /// nTotal and nMax are plain values set by callers. Nothing here ties nTotal to the array or
    /// keeps nMax equal to the array length.
    /// </summary>
    public class TouchesContainer : IDisposable
    {

        #region Class Declarations

        private Byte	m_nTotal;
        private Byte	m_nMax;
        private UInt16	m_TimeStamp;
        private OneTouch[]  m_Touches;

        #endregion
	
    
        public TouchesContainer(Byte p_nMax)
        {
            // A capacity of 0 becomes 10, the same as the parameterless constructor.
            if (p_nMax == 0) p_nMax = 10;
            m_Touches = new OneTouch[p_nMax];
            m_TimeStamp = 0;
            m_nMax = p_nMax;
        
        }

        public TouchesContainer()
        {
            m_Touches = new OneTouch[10];
            m_TimeStamp = 0;
            m_nMax = 10;
        }
        /// <summary>
        /// After this call, touches returns null until Resize or the touches setter supplies a new
        /// array.
        /// </summary>
        private void ReleaseTouches()
        {
            if (m_Touches!=null)		m_Touches = null;
        }


        /// <summary>
        /// Copies field by field into this object's own array, so the two containers do not share
        /// OneTouch storage afterwards. The loop runs up to the source's nMax over both arrays; this
        /// array grows to that size first.
        /// </summary>
        public void Assign(TouchesContainer p_TouchesContainer)
        {
            m_nTotal = p_TouchesContainer.m_nTotal;
            m_TimeStamp       = p_TouchesContainer.m_TimeStamp;
            m_nMax            = p_TouchesContainer.m_nMax;
            // Array.Resize keeps the existing elements and appends default ones. An array that is
            // already long enough keeps its length.
            if (m_Touches.Length < m_nMax) Array.Resize(ref m_Touches, m_nMax);
            // Assigning to m_Touches[i].field writes into the stored element, because an array
            // element of a struct type is a variable, not a copy.
            for (int i = 0; i < m_nMax; i++) {
                // ID is copied before drawn because the ID setter clears drawn. In the opposite
                // order, the copied drawn flag would be lost.
                m_Touches[i].ID       = p_TouchesContainer.m_Touches[i].ID;
                m_Touches[i].t        = p_TouchesContainer.m_Touches[i].t;
                m_Touches[i].x        = p_TouchesContainer.m_Touches[i].x;
                m_Touches[i].xu       = p_TouchesContainer.m_Touches[i].xu;
                m_Touches[i].y        = p_TouchesContainer.m_Touches[i].y;
                m_Touches[i].yu       = p_TouchesContainer.m_Touches[i].yu;
                m_Touches[i].z        = p_TouchesContainer.m_Touches[i].z;
                m_Touches[i].tipsw    = p_TouchesContainer.m_Touches[i].tipsw;
                m_Touches[i].drawn    = p_TouchesContainer.m_Touches[i].drawn;
            }      
        }

        /// <summary>
        /// Discards all stored touches and allocates a fresh array of p_nMax default touches, or 10
        /// when p_nMax is 0. m_nMax and m_nTotal keep their old values.
        /// </summary>
        public void Resize(Byte p_nMax)
        {
            if (m_Touches!=null)   m_Touches = null;
            if(p_nMax > 0){
                m_Touches = new OneTouch[p_nMax];
            }else{
                m_Touches = new OneTouch[10];
            }
        }

        #region Public Accessors
        public Byte nTotal
        {
            get { return m_nTotal; }
            set { m_nTotal = value; }
        }

        public Byte nMax
        {
            get { return m_nMax; }
            set { m_nMax = value; }
        }

        public UInt16 TimeStamp
        {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        }

        /// <summary>
        /// Returns the array itself, so a caller writing touches[i] changes this container's data.
        /// Setting it swaps the array without updating nMax.
        /// </summary>
        public OneTouch[] touches
        {
            get { return m_Touches; }
            set { m_Touches = value; }
        }


        #endregion
        #region IDisposable Implementation
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After Dispose the array is null, so calling Assign on this container throws a
                // NullReferenceException.
                ReleaseTouches();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }


    /// <summary>
    /// Unlike TouchesContainer, this type takes a 16-bit capacity and does not replace 0 with 10.
    /// </summary>
    public class TimeAndTouches : IDisposable
    {
        #region Class Declarations
        private Int64 m_PerfCounter;
        private OneTouch[] m_Touches;
        #endregion
        /// <summary>
        /// p_nMax must be at least 1, because element 0 is written straight after the allocation.
        /// The values written equal the array's defaults.
        /// </summary>
        public TimeAndTouches(UInt16 p_nMax)
        {
            m_Touches = new OneTouch[p_nMax];

            m_Touches[0].ID = 0;
            m_Touches[0].t = 0;
            m_Touches[0].x = 0;
            m_Touches[0].xu = 0;
            m_Touches[0].y = 0;
            m_Touches[0].yu = 0;
            m_Touches[0].z = 0;
            m_Touches[0].tipsw = false;
            m_Touches[0].drawn = false;

            // The counter starts at 0 and is only stored here; callers fill it in.
            m_PerfCounter = 0;
        
        }
        public TimeAndTouches()
        {
            m_Touches = new OneTouch[10];

            m_Touches[0].ID = 0;
            m_Touches[0].t = 0;
            m_Touches[0].x = 0;
            m_Touches[0].xu = 0;
            m_Touches[0].y = 0;
            m_Touches[0].yu = 0;
            m_Touches[0].z = 0;
            m_Touches[0].tipsw = false;
            m_Touches[0].drawn = false;

            m_PerfCounter = 0;
        }
        private void ReleaseTouches()
        {
            if (m_Touches!=null)		m_Touches = null;
        }
        #region Public Accessors
        public Int64 PerfCounter
        {
            get { return m_PerfCounter; }
            set { m_PerfCounter = value; }
        }

        public OneTouch[] touches
        {
            get { return m_Touches; }
            set { m_Touches = value; }
        }



        #endregion
        #region IDisposable Implementation
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseTouches();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }


    /// <summary>
    /// Keeps one parameter's name, group, subgroup, address, UIType and byte count, plus its value
    /// as text. UpToDate is cleared whenever that text changes.
    /// </summary>
    public class RandomAccessParameter:System.IDisposable
    {
        #region Class Declarations
        private string m_Name;
        private string m_Description;
        private string m_Group;
        private string m_SubGroup;
        private UInt32 m_Address;
        private UInt16 m_UIType;
        private UInt16 m_NbBytes;
        private string m_Value;
        private Boolean m_UpToDate;
        #endregion

        #region Constructor and Destructor
        public RandomAccessParameter(string p_Name, string p_Description, string p_Group, string SubGroup,
                                     UInt32 p_Address, UInt16 p_UIType, UInt16 p_NbBytes, string p_Value)
        {
            m_Name = p_Name;
            m_Description = p_Description;
            m_Group = p_Group;
            m_SubGroup = SubGroup;
            m_Address = p_Address;
            m_UIType = p_UIType;
            m_NbBytes = p_NbBytes;
            m_Value = p_Value;
            // Every new parameter starts as not up to date, whatever value it is given.
            m_UpToDate = false;
        }
        public RandomAccessParameter()
        {
            m_Name = "";
            m_Description = "";
            m_Group = "";
            m_SubGroup = "";
            m_Address = 0;
            m_UIType = 1;
            m_NbBytes = 2;
            m_Value = "";
            m_UpToDate = false;
        }
        
        private void ReleaseResources()
        {
        }
        #endregion

        
        #region Public Accessors
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public string Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }

        public string SubGroup
        {
            get { return m_SubGroup; }
            set { m_SubGroup = value; }
        }

        public UInt32 Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }


        public UInt16 UIType
        {
            get { return m_UIType; }
            set { m_UIType = value; }
        }

        public UInt16 NbBytes
        {
            get { return m_NbBytes; }
            set { m_NbBytes = value; }
        }

        public string Value
        {
            get { return m_Value; }
            set {
                // check if value has changed. If it has, then mark this as UpToDate = 0
                if (m_Value != value)
                {
                    m_Value = value;
                    this.UpToDate = false; 
                }
            }
        }

        public Boolean UpToDate
        {
            get { return m_UpToDate; }
            set { m_UpToDate = value; }
        }


        #endregion

        #region IDisposable Implementation
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        /// <summary>
        /// No field is cleared by Dispose, so every property stays readable afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
