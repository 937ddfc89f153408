using System;
using System.Collections.Generic;

namespace iCalendar {
    /// <summary>
    /// Represents an iCalendar object.
    /// </summary>
    public class Calendar {
        /// <summary>
        /// Created in the constructor, so Events is not null unless the internal setter assigns
        /// null.
        /// </summary>
        private List<CalendarEvent> events;

        /// <summary>
        /// Gets or sets the name of the calendar.
        /// </summary>
        /// <value>The name of the calendar.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the events in the calendar.
        /// </summary>
        /// <value>The events in the calendar.</value>
        public List<CalendarEvent> Events {
            get { return this.events; }
            // The setter is internal, so code outside the assembly can change the list's contents
            // but not replace it.
            internal set { this.events = value; }
        }

        /// <summary>
        /// Gets or sets the number of events in the calendar.
        /// </summary>
        /// <value>The number of events in the calendar.</value>
        public int NumberOfEvents { get; set; }
        public iCalendarVersion Version { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="iCalendar.Calendar"/> class.
        /// </summary>
        public Calendar() {
            // Name starts as an empty string rather than null.
            this.Name = string.Empty;
            this.events = new List<CalendarEvent>();
        }
    }
    /// <summary>
    /// Represents an event in the calendar.
    /// </summary>
    public class CalendarEvent {

        /// <summary>
        /// Gets or sets the date and time that the event starts at.
        /// </summary>
        /// <value>The date and time that the event starts at.</value>
        public DateTime Start { get; set; }

        /// <summary>
        /// Gets or sets the date and time that the event will end at.
        /// </summary>
        /// <value>The date and time that the event ends at.</value>
        public DateTime End { get; set; }

        /// <summary>
        /// Gets or sets the short description of the event.
        /// </summary>
        /// <value>The short description of the event.</value>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets the long description of the event.
        /// </summary>
        /// <value>The long description of the event.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the location of the event as a free text string.
        /// </summary>
        /// <value>The location of the event as free text.</value>
        public string Location { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="iCalendar.CalendarEvent"/> is ongoing.
        /// </summary>
        /// <value><c>true</c> if ongoing; otherwise, <c>false</c>.</value>
        public bool Ongoing { get { DateTime now = DateTime.Now; return Start <= now && End >= now; } }

         
        /// <summary>
        /// Two events are equal when Description, Start and End all match; Summary and Location are
        /// ignored. An argument that is null or not a CalendarEvent throws ArgumentException
        /// instead of returning false. A null Description on this instance throws.
        /// </summary>
        public  override  bool  Equals(object  obj)
        {
            CalendarEvent  other  =  obj  as  CalendarEvent;
            if  (other  ==  null)
                throw  new  ArgumentException("obj");
            if (Description.Equals(other.Description))
                if (Start.Equals(other.Start))
                    return End.Equals(other.End);
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="iCalendar.CalendarEvent"/> is equal to the current <see cref="iCalendar.CalendarEvent"/>.
        /// </summary>
        /// <param name="calendarEvent">The <see cref="iCalendar.CalendarEvent"/> to compare with the current <see cref="iCalendar.CalendarEvent"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="iCalendar.CalendarEvent"/> is equal to the current
        /// <see cref="iCalendar.CalendarEvent"/>; otherwise, <c>false</c>.</returns>
        public  bool  Equals(CalendarEvent  calendarEvent)
        {
            // The cast routes the call to the object override, so both overloads share one rule,
            // including the throw on null.
            return Equals((object)calendarEvent);
        }
    }
}
