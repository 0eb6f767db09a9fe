/*
 * Turns a double-valued key-frame animation into a timed command runner. Each registered time adds
 * a discrete key frame whose value is that time in seconds, and the commands for it go into a
 * table keyed by the same number. CallEventHandler, shaped as a property-changed callback, reads
 * the new animated value and runs the commands stored under it. The animation joins the timeline
 * collection given to the constructor, and its Duration follows the Duration helper one way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TT
{
    public class DiscreteKeyFrameManager
    {
        DependencyPropertyHelper<System.Windows.Duration> _DurationDP;
        TimelineCollection _timelineCollection;
        DoubleAnimationUsingKeyFrames _frames;
        Hashtable _events;

        public DiscreteKeyFrameManager(TimelineCollection timelineCollection)
        {
            _events = new Hashtable();
            _frames = new DoubleAnimationUsingKeyFrames();
            _timelineCollection = timelineCollection;
            _timelineCollection.Add(_frames);


            DependencyPropertyHelper<System.Windows.Duration>.AddBinding("Value", Duration, BindingMode.OneWay, _frames, DoubleAnimationUsingKeyFrames.DurationProperty);
        }

        public TimelineCollection TimelineCollection
        {
            get { return _timelineCollection; }
            set { _timelineCollection = value; }
        }

        public DoubleAnimationUsingKeyFrames Frames
        {
            get { return _frames; }
        }

        public DependencyPropertyHelper<System.Windows.Duration> Duration
        {
            get
            {
                if (_DurationDP == null)
                {
                    _DurationDP = new DependencyPropertyHelper<Duration>();
                }
                return _DurationDP;
            }
        }

        public void Clear()
        {
            _events.Clear();
            _frames.KeyFrames.Clear();
        }

        public void AddEventHandler(KeyTime eventTime, ICommand command)
        {
            List<ICommand> temp;

            // Example: a KeyTime of 1:30 gives key 90.0, used both as the table key and as the
            // frame's value, so the value seen later finds its commands by exact equality.
            double key = eventTime.TimeSpan.TotalSeconds;

            // A repeated time appends to the existing list, but each call still adds its own key
            // frame.
            if (_events[key] == null)
            {
                temp = new List<ICommand>();

                temp.Add(command);
                _events.Add(key, temp);
            }

            else
            {
                temp = (List<ICommand>)_events[key];

                temp.Add(command);
            }

            _frames.KeyFrames.Add(new DiscreteDoubleKeyFrame(key, eventTime));
        }

        public void CallEventHandler(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            double key = (double)args.NewValue;

            List<ICommand> commands = (List<ICommand>)_events[key];

            if (commands != null)
            {
                foreach (ICommand command in commands)
                {
                    // A TTCommand runs with its own Parameters; other commands receive the change
                    // args, and null entries are skipped.
                    if (command is TTCommand)
                    {
                        TTCommand ttCommand = (TTCommand)command;

                        if (command.CanExecute(null))
                            ttCommand.Execute(ttCommand.Parameters);
                    }
                    else if (command != null && command.CanExecute(null))
                        command.Execute(args);
                }
            }

        }
    }

}
