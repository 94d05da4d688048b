/*
 * Runs a chain of steps one after another, mostly WPF animations and timed waits. Each queued step
 * is an Action<Action>: it receives a continuation and must call it before the following step can
 * start. The Enqueue builders append steps only while the queue is not running, and they return
 * the same instance so calls can be chained. Run starts the chain, and ExecuteNext drives it by
 * handing each step a continuation that reports progress, raises AfterExecute and then calls
 * ExecuteNext again. Pause and Cancel never interrupt the step in flight; they only set flags that
 * ExecuteNext reads before the next dequeue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using Peak.Tools;

namespace UIUtilities
{
    /// <summary>
    /// The queue can be reused: each finished run leaves it empty with TotalActionCount at 0, so
    /// new steps can be enqueued and Run called again until Dispose sets the queue to null.
    /// </summary>
    public class ActionQueue : IDisposable
    {
        /// <summary>
        /// Handlers receive the continuation that dequeues the next step, not the step itself, so a
        /// handler must invoke it or the chain stalls. Cancel removes every handler.
        /// </summary>
        public event Action<Action> BeforeExecute;
        /// <summary>
        /// Raised after each step completes and after progress is reported. The argument is the
        /// continuation that calls ExecuteNext, so a handler must invoke it for the run to go on.
        /// </summary>
        public event Action<Action> AfterExecute;
        /// <summary>
        /// Raised after each completed step with a value clamped to 0..1 (see PokeProgress). Unlike
        /// Cancelled and Ended, it is not cleared when a run ends; only
        /// SetExclusiveProgressReportHandler and Dispose reset it.
        /// </summary>
        public event Action<float> ProgressReport;
        /// <summary>
        /// Raised once from Cancel, and only while running, before ShouldCancel is set. Both Cancel
        /// and Clear null it, and Clear runs at the end of every run.
        /// </summary>
        public event Action WillCancel;
        /// <summary>
        /// Raised when ExecuteNext tears down a cancelled run and then set to null. A run that
        /// drains normally also nulls it, without raising it.
        /// </summary>
        public event Action Cancelled;
        /// <summary>
        /// The argument is true when the run ended through cancellation and false when the queue
        /// drained. The event is set to null right after it is raised, so handlers added from
        /// inside a handler are discarded too.
        /// </summary>
        public event Action<bool> Ended;

        /// <summary>
        /// Subtracted from both the step total and the remaining count in PokeProgress. With 0,
        /// every enqueued step counts toward progress, waits included.
        /// </summary>
        public int ProgressOffset { get; set; } = 0;
        /// <summary>
        /// True from Run until the run ends or Pause is called. While it is true, every Enqueue
        /// overload, Wait and Clear return without doing anything.
        /// </summary>
        public bool IsRunning { get; private set; } = false;
        /// <summary>
        /// Set by Cancel and read by ExecuteNext before the next dequeue. Run resets it.
        /// </summary>
        public bool ShouldCancel { get; private set; } = false;
        /// <summary>
        /// Captured by Run. Animation steps read it when they execute and use duration 0 when it is
        /// false; Wait skips its delay when it is false.
        /// </summary>
        public bool Animated { get; private set; }
        /// <summary>
        /// Each entry is given the continuation to call once it finishes. Dispose sets this to
        /// null, which is why Clear uses a null-conditional.
        /// </summary>
        private Queue<Action<Action>> Actions { get; set; } = new Queue<Action<Action>>();
        /// <summary>
        /// Counts the steps enqueued since the last Clear. An animation with a non-zero delay adds
        /// two: one for its Wait and one for the animation itself.
        /// </summary>
        public int TotalActionCount { get; private set; } = 0;

        /// <summary>
        /// Overloads without a delay or easing function pass 0 and EasingFunctions.None to the full
        /// UIElement overload.
        /// </summary>
        public ActionQueue EnqueueAnimateDouble(double duration, UIElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue)
        {
            return EnqueueAnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        public ActionQueue EnqueueAnimateDouble(double duration, UIElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue, EasingFunctions easingFunction)
        {
            return EnqueueAnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction);
        }

        public ActionQueue EnqueueAnimateDouble(double duration, double delay, UIElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue)
        {
            return EnqueueAnimateDouble(duration, delay, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        /// <summary>
        /// A non-zero delay is queued as a separate Wait step ahead of the animation, which is why
        /// every WpfAnimation call in this class receives 0 as its delay.
        /// </summary>
        public ActionQueue EnqueueAnimateDouble(double duration, double delay, UIElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            // next is passed as the final argument to WpfAnimation.AnimateDouble, so the queue
            // moves on only once that call invokes it.
            Enqueue(next =>
            {
                // Enqueue(Action<Action>) already posts each step to the UI thread at Render
                // priority. This UIElement overload posts a second time, so its animation starts
                // one dispatcher pass later than in the other overloads.
                UIThreadHandler.Post(() =>
                {
                    // This is checked when the step runs, not when it is enqueued, so the flag
                    // given to Run applies even to steps enqueued before it.
                    if (!Animated) duration = 0;
                    WpfAnimation.AnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction, next);
                }, System.Windows.Threading.DispatcherPriority.Render);
            });

            return this;
        }

        /// <summary>
        /// Forwards with no delay and EasingFunctions.None.
        /// </summary>
        public ActionQueue EnqueueAnimateVisibility(double duration, UIElement elementToAnimate, Visibility toValue)
        {
            return EnqueueAnimateVisibility(duration, 0, elementToAnimate, toValue, EasingFunctions.None);
        }

        public ActionQueue EnqueueAnimateVisibility(double duration, UIElement elementToAnimate, Visibility toValue, EasingFunctions easingFunction)
        {
            return EnqueueAnimateVisibility(duration, 0, elementToAnimate, toValue, easingFunction);
        }

        public ActionQueue EnqueueAnimateVisibility(double duration, double delay, UIElement elementToAnimate, Visibility toValue)
        {
            return EnqueueAnimateVisibility(duration, delay, elementToAnimate, toValue, EasingFunctions.None);
        }

        /// <summary>
        /// Uses the same wait-then-animate pattern as the double overloads. The step body already
        /// runs inside the Render-priority post made by Enqueue(Action&lt;Action&gt;).
        /// </summary>
        public ActionQueue EnqueueAnimateVisibility(double duration, double delay, UIElement elementToAnimate, Visibility toValue, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                // With animation off, the visibility change still goes through WpfAnimation, just
                // with duration 0.
                if (!Animated) duration = 0;
                WpfAnimation.AnimateVisibility(duration, 0, elementToAnimate, toValue, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// The ContentElement overloads mirror the UIElement ones, differing only in the target
        /// type that WpfAnimation.AnimateDouble receives.
        /// </summary>
        public ActionQueue EnqueueAnimateDouble(double duration, ContentElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue)
        {
            return EnqueueAnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        public ActionQueue EnqueueAnimateDouble(double duration, ContentElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue, EasingFunctions easingFunction)
        {
            return EnqueueAnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction);
        }

        public ActionQueue EnqueueAnimateDouble(double duration, double delay, ContentElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue)
        {
            return EnqueueAnimateDouble(duration, delay, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        /// <summary>
        /// Unlike the UIElement variant, this one adds no extra dispatcher post around the
        /// animation.
        /// </summary>
        public ActionQueue EnqueueAnimateDouble(double duration, double delay, ContentElement objectToAnimate, DependencyProperty propertyToAnimate, double toValue, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.AnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Color animations target an Animatable and forward to the full overload with no delay and
        /// no easing.
        /// </summary>
        public ActionQueue EnqueueAnimateColor(double duration, Animatable objectToAnimate, DependencyProperty propertyToAnimate, System.Windows.Media.Color toValue)
        {
            return EnqueueAnimateColor(duration, 0, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        public ActionQueue EnqueueAnimateColor(double duration, Animatable objectToAnimate, DependencyProperty propertyToAnimate, System.Windows.Media.Color toValue, EasingFunctions easingFunction)
        {
            return EnqueueAnimateColor(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction);
        }

        public ActionQueue EnqueueAnimateColor(double duration, double delay, Animatable objectToAnimate, DependencyProperty propertyToAnimate, System.Windows.Media.Color toValue)
        {
            return EnqueueAnimateColor(duration, delay, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        /// <summary>
        /// Same wait-then-animate pattern; next is the completion argument of
        /// WpfAnimation.AnimateColor.
        /// </summary>
        public ActionQueue EnqueueAnimateColor(double duration, double delay, Animatable objectToAnimate, DependencyProperty propertyToAnimate, System.Windows.Media.Color toValue, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.AnimateColor(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Double animations on an Animatable forward the same way as the UIElement and
        /// ContentElement groups.
        /// </summary>
        public ActionQueue EnqueueAnimateDouble(double duration, Animatable objectToAnimate, DependencyProperty propertyToAnimate, double toValue)
        {
            return EnqueueAnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        public ActionQueue EnqueueAnimateDouble(double duration, Animatable objectToAnimate, DependencyProperty propertyToAnimate, double toValue, EasingFunctions easingFunction)
        {
            return EnqueueAnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction);
        }

        public ActionQueue EnqueueAnimateDouble(double duration, double delay, Animatable objectToAnimate, DependencyProperty propertyToAnimate, double toValue)
        {
            return EnqueueAnimateDouble(duration, delay, objectToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        /// <summary>
        /// Overload resolution on the Animatable parameter picks this variant over the UIElement
        /// and ContentElement ones.
        /// </summary>
        public ActionQueue EnqueueAnimateDouble(double duration, double delay, Animatable objectToAnimate, DependencyProperty propertyToAnimate, double toValue, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.AnimateDouble(duration, 0, objectToAnimate, propertyToAnimate, toValue, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Forwards to the EnqueueAnimate overloads, which are selected because toValue is a
        /// Thickness.
        /// </summary>
        public ActionQueue EnqueueAnimateThickness(double duration, UIElement elementToAnimate, DependencyProperty propertyToAnimate, Thickness toValue)
        {
            return EnqueueAnimate(duration, 0, elementToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        public ActionQueue EnqueueAnimate(double duration, UIElement elementToAnimate, DependencyProperty propertyToAnimate, Thickness toValue, EasingFunctions easingFunction)
        {
            return EnqueueAnimate(duration, 0, elementToAnimate, propertyToAnimate, toValue, easingFunction);
        }

        public ActionQueue EnqueueAnimate(double duration, double delay, UIElement elementToAnimate, DependencyProperty propertyToAnimate, Thickness toValue)
        {
            return EnqueueAnimate(duration, delay, elementToAnimate, propertyToAnimate, toValue, EasingFunctions.None);
        }

        /// <summary>
        /// Thickness steps use the same wait-then-animate shape, with next handed to
        /// WpfAnimation.AnimateThickness.
        /// </summary>
        public ActionQueue EnqueueAnimate(double duration, double delay, UIElement elementToAnimate, DependencyProperty propertyToAnimate, Thickness toValue, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.AnimateThickness(duration, 0, elementToAnimate, propertyToAnimate, toValue, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Absolute X scaling, forwarding with no delay and no easing.
        /// </summary>
        public ActionQueue EnqueueScalingX(double duration, UIElement elementToAnimate, double targetScaleX)
        {
            return EnqueueScalingX(duration, 0, elementToAnimate, targetScaleX, EasingFunctions.None);
        }

        public ActionQueue EnqueueScalingX(double duration, UIElement elementToAnimate, double targetScaleX, EasingFunctions easingFunction)
        {
            return EnqueueScalingX(duration, 0, elementToAnimate, targetScaleX, easingFunction);
        }

        public ActionQueue EnqueueScalingX(double duration, double delay, UIElement elementToAnimate, double targetScaleX)
        {
            return EnqueueScalingX(duration, delay, elementToAnimate, targetScaleX, EasingFunctions.None);
        }

        /// <summary>
        /// targetScaleX is passed to WpfAnimation.ScaleToX unchanged, as a target value rather than
        /// a ratio.
        /// </summary>
        public ActionQueue EnqueueScalingX(double duration, double delay, UIElement elementToAnimate, double targetScaleX, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.ScaleToX(duration, 0, elementToAnimate, targetScaleX, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Absolute Y scaling, forwarding like the X group.
        /// </summary>
        public ActionQueue EnqueueScalingY(double duration, UIElement elementToAnimate, double targetScaleY)
        {
            return EnqueueScalingY(duration, 0, elementToAnimate, targetScaleY, EasingFunctions.None);
        }

        public ActionQueue EnqueueScalingY(double duration, UIElement elementToAnimate, double targetScaleY, EasingFunctions easingFunction)
        {
            return EnqueueScalingY(duration, 0, elementToAnimate, targetScaleY, easingFunction);
        }

        public ActionQueue EnqueueScalingY(double duration, double delay, UIElement elementToAnimate, double targetScaleY)
        {
            return EnqueueScalingY(duration, delay, elementToAnimate, targetScaleY, EasingFunctions.None);
        }

        /// <summary>
        /// targetScaleY goes to WpfAnimation.ScaleToY unchanged, as a target value.
        /// </summary>
        public ActionQueue EnqueueScalingY(double duration, double delay, UIElement elementToAnimate, double targetScaleY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.ScaleToY(duration, 0, elementToAnimate, targetScaleY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Uniform scaling passes targetScale for both axes; for example, 1.5 reaches ScaleTo as X
        /// 1.5 and Y 1.5.
        /// </summary>
        public ActionQueue EnqueueScaling(double duration, UIElement elementToAnimate, double targetScale)
        {
            return EnqueueScaling(duration, 0, elementToAnimate, targetScale, targetScale, EasingFunctions.None);
        }

        public ActionQueue EnqueueScaling(double duration, UIElement elementToAnimate, double targetScale, EasingFunctions easingFunction)
        {
            return EnqueueScaling(duration, 0, elementToAnimate, targetScale, targetScale, easingFunction);
        }

        public ActionQueue EnqueueScaling(double duration, double delay, UIElement elementToAnimate, double targetScale)
        {
            return EnqueueScaling(duration, delay, elementToAnimate, targetScale, targetScale, EasingFunctions.None);
        }

        public ActionQueue EnqueueScaling(double duration, double delay, UIElement elementToAnimate, double targetScale, EasingFunctions easingFunction)
        {
            return EnqueueScaling(duration, delay, elementToAnimate, targetScale, targetScale, easingFunction);
        }

        public ActionQueue EnqueueScaling(double duration, UIElement elementToAnimate, double targetScaleX, double targetScaleY)
        {
            return EnqueueScaling(duration, 0, elementToAnimate, targetScaleX, targetScaleY, EasingFunctions.None);
        }

        public ActionQueue EnqueueScaling(double duration, UIElement elementToAnimate, double targetScaleX, double targetScaleY, EasingFunctions easingFunction)
        {
            return EnqueueScaling(duration, 0, elementToAnimate, targetScaleX, targetScaleY, easingFunction);
        }

        public ActionQueue EnqueueScaling(double duration, double delay, UIElement elementToAnimate, double targetScaleX, double targetScaleY)
        {
            return EnqueueScaling(duration, delay, elementToAnimate, targetScaleX, targetScaleY, EasingFunctions.None);
        }

        /// <summary>
        /// All the absolute two-axis and uniform scaling overloads end here, in one queued step.
        /// </summary>
        public ActionQueue EnqueueScaling(double duration, double delay, UIElement elementToAnimate, double targetScaleX, double targetScaleY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.ScaleTo(duration, 0, elementToAnimate, targetScaleX, targetScaleY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Relative scaling passes a ratio to WpfAnimation.ScaleByX instead of a target value.
        /// </summary>
        public ActionQueue EnqueueRelativeScalingX(double duration, UIElement elementToAnimate, double ratioX)
        {
            return EnqueueRelativeScalingX(duration, 0, elementToAnimate, ratioX, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeScalingX(double duration, UIElement elementToAnimate, double ratioX, EasingFunctions easingFunction)
        {
            return EnqueueRelativeScalingX(duration, 0, elementToAnimate, ratioX, easingFunction);
        }

        public ActionQueue EnqueueRelativeScalingX(double duration, double delay, UIElement elementToAnimate, double ratioX)
        {
            return EnqueueRelativeScalingX(duration, delay, elementToAnimate, ratioX, EasingFunctions.None);
        }

        /// <summary>
        /// ratioX is forwarded unchanged.
        /// </summary>
        public ActionQueue EnqueueRelativeScalingX(double duration, double delay, UIElement elementToAnimate, double ratioX, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.ScaleByX(duration, 0, elementToAnimate, ratioX, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Same shape as the relative X group, for the Y axis.
        /// </summary>
        public ActionQueue EnqueueRelativeScalingY(double duration, UIElement elementToAnimate, double ratioY)
        {
            return EnqueueRelativeScalingY(duration, 0, elementToAnimate, ratioY, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeScalingY(double duration, UIElement elementToAnimate, double ratioY, EasingFunctions easingFunction)
        {
            return EnqueueRelativeScalingY(duration, 0, elementToAnimate, ratioY, easingFunction);
        }

        public ActionQueue EnqueueRelativeScalingY(double duration, double delay, UIElement elementToAnimate, double ratioY)
        {
            return EnqueueRelativeScalingY(duration, delay, elementToAnimate, ratioY, EasingFunctions.None);
        }

        /// <summary>
        /// ratioY is forwarded unchanged to WpfAnimation.ScaleByY.
        /// </summary>
        public ActionQueue EnqueueRelativeScalingY(double duration, double delay, UIElement elementToAnimate, double ratioY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.ScaleByY(duration, 0, elementToAnimate, ratioY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// uniformRatio is duplicated into ratioX and ratioY for the two-axis overload.
        /// </summary>
        public ActionQueue EnqueueRelativeScaling(double duration, UIElement elementToAnimate, double uniformRatio)
        {
            return EnqueueRelativeScaling(duration, 0, elementToAnimate, uniformRatio, uniformRatio, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeScaling(double duration, UIElement elementToAnimate, double uniformRatio, EasingFunctions easingFunction)
        {
            return EnqueueRelativeScaling(duration, 0, elementToAnimate, uniformRatio, uniformRatio, easingFunction);
        }

        public ActionQueue EnqueueRelativeScaling(double duration, double delay, UIElement elementToAnimate, double uniformRatio)
        {
            return EnqueueRelativeScaling(duration, delay, elementToAnimate, uniformRatio, uniformRatio, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeScaling(double duration, double delay, UIElement elementToAnimate, double uniformRatio, EasingFunctions easingFunction)
        {
            return EnqueueRelativeScaling(duration, delay, elementToAnimate, uniformRatio, uniformRatio, easingFunction);
        }

        public ActionQueue EnqueueRelativeScaling(double duration, UIElement elementToAnimate, double ratioX, double ratioY)
        {
            return EnqueueRelativeScaling(duration, 0, elementToAnimate, ratioX, ratioY, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeScaling(double duration, UIElement elementToAnimate, double ratioX, double ratioY, EasingFunctions easingFunction)
        {
            return EnqueueRelativeScaling(duration, 0, elementToAnimate, ratioX, ratioY, easingFunction);
        }

        public ActionQueue EnqueueRelativeScaling(double duration, double delay, UIElement elementToAnimate, double ratioX, double ratioY)
        {
            return EnqueueRelativeScaling(duration, delay, elementToAnimate, ratioX, ratioY, EasingFunctions.None);
        }

        /// <summary>
        /// All the relative two-axis and uniform scaling overloads end here, in one queued step for
        /// WpfAnimation.ScaleBy.
        /// </summary>
        public ActionQueue EnqueueRelativeScaling(double duration, double delay, UIElement elementToAnimate, double ratioX, double ratioY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.ScaleBy(duration, 0, elementToAnimate, ratioX, ratioY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Absolute horizontal translation, forwarding with no delay and no easing.
        /// </summary>
        public ActionQueue EnqueueTranslateToX(double duration, UIElement elementToAnimate, double targetX)
        {
            return EnqueueTranslateToX(duration, 0, elementToAnimate, targetX, EasingFunctions.None);
        }

        public ActionQueue EnqueueTranslateToX(double duration, UIElement elementToAnimate, double targetX, EasingFunctions easingFunction)
        {
            return EnqueueTranslateToX(duration, 0, elementToAnimate, targetX, easingFunction);
        }

        public ActionQueue EnqueueTranslateToX(double duration, double delay, UIElement elementToAnimate, double targetX)
        {
            return EnqueueTranslateToX(duration, delay, elementToAnimate, targetX, EasingFunctions.None);
        }

        /// <summary>
        /// targetX goes to WpfAnimation.TranslateToX as a target position.
        /// </summary>
        public ActionQueue EnqueueTranslateToX(double duration, double delay, UIElement elementToAnimate, double targetX, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.TranslateToX(duration, 0, elementToAnimate, targetX, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Absolute vertical translation.
        /// </summary>
        public ActionQueue EnqueueTranslateToY(double duration, UIElement elementToAnimate, double targetY)
        {
            return EnqueueTranslateToY(duration, 0, elementToAnimate, targetY, EasingFunctions.None);
        }

        public ActionQueue EnqueueTranslateToY(double duration, UIElement elementToAnimate, double targetY, EasingFunctions easingFunction)
        {
            return EnqueueTranslateToY(duration, 0, elementToAnimate, targetY, easingFunction);
        }

        public ActionQueue EnqueueTranslateToY(double duration, double delay, UIElement elementToAnimate, double targetY)
        {
            return EnqueueTranslateToY(duration, delay, elementToAnimate, targetY, EasingFunctions.None);
        }

        /// <summary>
        /// targetY goes to WpfAnimation.TranslateToY as a target position.
        /// </summary>
        public ActionQueue EnqueueTranslateToY(double duration, double delay, UIElement elementToAnimate, double targetY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.TranslateToY(duration, 0, elementToAnimate, targetY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Two-axis absolute translation.
        /// </summary>
        public ActionQueue EnqueueTranslationTo(double duration, UIElement elementToAnimate, double targetX, double targetY)
        {
            return EnqueueTranslationTo(duration, 0, elementToAnimate, targetX, targetY, EasingFunctions.None);
        }

        public ActionQueue EnqueueTranslationTo(double duration, UIElement elementToAnimate, double targetX, double targetY, EasingFunctions easingFunction)
        {
            return EnqueueTranslationTo(duration, 0, elementToAnimate, targetX, targetY, easingFunction);
        }

        public ActionQueue EnqueueTranslationTo(double duration, double delay, UIElement elementToAnimate, double targetX, double targetY)
        {
            return EnqueueTranslationTo(duration, delay, elementToAnimate, targetX, targetY, EasingFunctions.None);
        }

        /// <summary>
        /// Both targets travel in one queued step, so TotalActionCount grows by one (two with a
        /// delay).
        /// </summary>
        public ActionQueue EnqueueTranslationTo(double duration, double delay, UIElement elementToAnimate, double targetX, double targetY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.TranslateTo(duration, 0, elementToAnimate, targetX, targetY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Relative translation passes a distance instead of a target position.
        /// </summary>
        public ActionQueue EnqueueRelativeTranslationX(double duration, UIElement elementToAnimate, double distanceX)
        {
            return EnqueueRelativeTranslationX(duration, 0, elementToAnimate, distanceX, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeTranslationX(double duration, UIElement elementToAnimate, double distanceX, EasingFunctions easingFunction)
        {
            return EnqueueRelativeTranslationX(duration, 0, elementToAnimate, distanceX, easingFunction);
        }

        public ActionQueue EnqueueRelativeTranslationX(double duration, double delay, UIElement elementToAnimate, double distanceX)
        {
            return EnqueueRelativeTranslationX(duration, delay, elementToAnimate, distanceX, EasingFunctions.None);
        }

        /// <summary>
        /// distanceX is forwarded unchanged to WpfAnimation.TranslateByX.
        /// </summary>
        public ActionQueue EnqueueRelativeTranslationX(double duration, double delay, UIElement elementToAnimate, double distanceX, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.TranslateByX(duration, 0, elementToAnimate, distanceX, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Relative vertical translation.
        /// </summary>
        public ActionQueue EnqueueRelativeTranslationY(double duration, UIElement elementToAnimate, double distanceY)
        {
            return EnqueueRelativeTranslationY(duration, 0, elementToAnimate, distanceY, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeTranslationY(double duration, UIElement elementToAnimate, double distanceY, EasingFunctions easingFunction)
        {
            return EnqueueRelativeTranslationY(duration, 0, elementToAnimate, distanceY, easingFunction);
        }

        public ActionQueue EnqueueRelativeTranslationY(double duration, double delay, UIElement elementToAnimate, double distanceY)
        {
            return EnqueueRelativeTranslationY(duration, delay, elementToAnimate, distanceY, EasingFunctions.None);
        }

        /// <summary>
        /// distanceY is forwarded unchanged to WpfAnimation.TranslateByY.
        /// </summary>
        public ActionQueue EnqueueRelativeTranslationY(double duration, double delay, UIElement elementToAnimate, double distanceY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.TranslateByY(duration, 0, elementToAnimate, distanceY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// Two-axis relative translation.
        /// </summary>
        public ActionQueue EnqueueRelativeTranslation(double duration, UIElement elementToAnimate, double distanceX, double distanceY)
        {
            return EnqueueRelativeTranslation(duration, 0, elementToAnimate, distanceX, distanceY, EasingFunctions.None);
        }

        public ActionQueue EnqueueRelativeTranslation(double duration, UIElement elementToAnimate, double distanceX, double distanceY, EasingFunctions easingFunction)
        {
            return EnqueueRelativeTranslation(duration, 0, elementToAnimate, distanceX, distanceY, easingFunction);
        }

        public ActionQueue EnqueueRelativeTranslation(double duration, double delay, UIElement elementToAnimate, double distanceX, double distanceY)
        {
            return EnqueueRelativeTranslation(duration, delay, elementToAnimate, distanceX, distanceY, EasingFunctions.None);
        }

        /// <summary>
        /// Both distances travel in one queued step for WpfAnimation.TranslateBy.
        /// </summary>
        public ActionQueue EnqueueRelativeTranslation(double duration, double delay, UIElement elementToAnimate, double distanceX, double distanceY, EasingFunctions easingFunction)
        {
            if (delay != 0)
            {
                Wait(delay);
            }

            Enqueue(next =>
            {
                if (!Animated) duration = 0;
                WpfAnimation.TranslateBy(duration, 0, elementToAnimate, distanceX, distanceY, easingFunction, next);
            });

            return this;
        }

        /// <summary>
        /// A second Run while running is ignored, so Animated cannot change mid-run. After Pause,
        /// Run resumes with the steps still queued.
        /// </summary>
        public ActionQueue Run(bool animated)
        {
            if (IsRunning) return this;
            IsRunning = true;
            // A Cancel issued during the last step leaves ShouldCancel true, because the
            // drained-queue path never reads it. Clearing it here keeps that flag from cancelling
            // the next run.
            ShouldCancel = false;
            Animated = animated;
            // With an empty queue, this raises Ended(false) synchronously before Run returns.
            ExecuteNext();
            return this;
        }

        /// <summary>
        /// Runs with animations and waits enabled.
        /// </summary>
        public ActionQueue Run()
        {
            return Run(true);
        }

        /// <summary>
        /// Called once by Run and then again as the final continuation of every step. It either
        /// tears the run down, stops for a pause, or starts the next step.
        /// </summary>
        private void ExecuteNext()
        {
            if (Actions.Any())
            {
                // Cancellation is only noticed here, between steps. The step that was running when
                // Cancel was called has already completed.
                if (ShouldCancel)
                {
                    // IsRunning must be false before Clear, because Clear does nothing while
                    // running. It also makes the check below return.
                    IsRunning = false;
                    Clear();
                    Cancelled?.Execute();
                    Cancelled = null;
                    Ended?.Execute(true);
                    Ended = null;
                }

                // This is reached with IsRunning false after a cancel or after Pause. A paused
                // queue keeps its remaining steps for the next Run.
                if (!IsRunning) return;

                // BeforeExecute receives the continuation that dequeues. With no handlers
                // attached, that continuation runs at once.
                ExecuteAsCallback(BeforeExecute, () =>
                {
                    // The dequeue happens inside the continuation, so a BeforeExecute handler that
                    // never calls it leaves the step in the queue.
                    Action<Action> action = Actions.Dequeue();
                    ExecuteAsCallback(action, () =>
                    {
                        // Progress is computed after the step finishes, so Actions.Count already
                        // excludes it.
                        PokeProgress();
                        // ExecuteNext is passed as a callback rather than looped over, so the
                        // chain advances only when the step and both handlers have called their
                        // continuations.
                        ExecuteAsCallback(AfterExecute, ExecuteNext);
                    });
                });
            }
            else
            {
                // When the queue is drained, Cancelled is discarded without being raised and Ended
                // reports false.
                IsRunning = false;
                // Resets TotalActionCount and WillCancel for the next run.
                Clear();
                Cancelled = null;
                Ended?.Execute(false);
                Ended = null;
            }
        }

        /// <summary>
        /// Overwrites the current exclusive cancelled handler.
        /// </summary>
        public ActionQueue SetExclusiveCancelledHandler(Action callback)
        {
            // Assigning null drops every handler added earlier with +=, whoever added it.
            // ExecuteNext still nulls this at the end of each run, so it has to be set again per
            // run.
            Cancelled = null;
            Cancelled += callback;
            return this;
        }

        /// <summary>
        /// Overwrites the current exclusive progress report handler.
        /// </summary>
        public ActionQueue SetExclusiveProgressReportHandler(Action<float> callback)
        {
            // ProgressReport is not cleared when a run ends, so this handler keeps receiving
            // progress in later runs until it is replaced or Dispose runs.
            ProgressReport = null;
            ProgressReport += callback;
            return this;
        }

        /// <summary>
        /// Calls an optional Action&lt;Action&gt; in a uniform way. A present delegate decides when
        /// next runs; otherwise next runs immediately through the Execute extension. With several
        /// subscribers, each one is handed the same next.
        /// </summary>
        private void ExecuteAsCallback(Action<Action> action, Action next)
        {
            if (action is not null) {
                action(next);
            }
            else
            {
                next.Execute();
            }
        }

        private void PokeProgress()
        {
            if (ProgressReport is null) return;
            // The floor of 1 keeps the division defined when ProgressOffset equals or exceeds
            // TotalActionCount.
            int taskCountForCalculation = Math.Max(TotalActionCount - ProgressOffset, 1);
            // With 4 steps and offset 0, the first step leaves Actions.Count at 3, giving (4 - 3)
            // / 4 = 0.25, and the last gives (4 - 0) / 4 = 1. With offset 1, the denominator is 3
            // and the first step gives (3 - 2) / 3 ≈ 0.33.
            float progress = (float)(taskCountForCalculation - (Actions.Count - ProgressOffset)) / taskCountForCalculation;
            // With offset 1 and 4 steps, the last step gives (3 - (0 - 1)) / 3 ≈ 1.33, which this
            // clamps to 1. Negative values clamp to 0.
            progress = Math.Max(Math.Min(progress, 1), 0);
            ProgressReport(progress);
        }

        /// <summary>
        /// Cleans the queue, force cancel all but the exclusive handlers, Cancelled, Progress, and Ended are preserved.
        /// </summary>
        public ActionQueue Cancel()
        {
            // Acts only while running. A paused queue has IsRunning false, so Cancel does nothing
            // there; Clear is what drops its steps.
            if (IsRunning)
            {
                // With these removed, the continuation of the step in flight skips AfterExecute
                // and goes straight to ExecuteNext, where ShouldCancel tears the run down.
                BeforeExecute = null;
                AfterExecute = null;
                // WillCancel fires synchronously on the caller's thread, possibly while the
                // current step is still running.
                WillCancel?.Execute();
                WillCancel = null;
                ShouldCancel = true;
            }
            return this;
        }

        /// <summary>
        /// Only clears IsRunning. The step in flight still finishes, and progress and AfterExecute
        /// still fire for it; ExecuteNext then stops without dequeuing. If that step was the last
        /// one, the run still ends with Ended(false).
        /// </summary>
        public ActionQueue Pause()
        {
            IsRunning = false;
            return this;
        }

        /// <summary>
        /// Ignored while running, so steps can only be appended before Run or while paused. The
        /// action runs on the UI thread at Render priority and next follows immediately, so any
        /// asynchronous work it starts is not waited for.
        /// </summary>
        public ActionQueue Enqueue(Action action)
        {
            if (IsRunning) return this;
            Actions.Enqueue(next =>
            {
                UIThreadHandler.Post(() =>
                {
                    action();
                    next();
                }, System.Windows.Threading.DispatcherPriority.Render);
            });
            TotalActionCount++;
            return this;
        }

        /// <summary>
        /// The action receives next and decides when, or whether, the queue continues.
        /// </summary>
        public ActionQueue Enqueue(Action<Action> action)
        {
            if (IsRunning) return this;
            Actions.Enqueue(next =>
            {
                UIThreadHandler.Post(() =>
                {
                    action(next);
                }, System.Windows.Threading.DispatcherPriority.Render);
            });
            TotalActionCount++;
            return this;
        }

        /// <summary>
        /// The task is awaited with ConfigureAwait(false). So next, and with it ExecuteNext and the
        /// BeforeExecute, AfterExecute and ProgressReport handlers, may run off the UI thread; the
        /// following step still posts its own work back through UIThreadHandler.
        /// </summary>
        public ActionQueue Enqueue(Func<Task> action)
        {
            if (IsRunning) return this;
            Actions.Enqueue(next =>
            {
                UIThreadHandler.Post<Task>(async () => {
                    await action().ConfigureAwait(false);
                    next();
                });
            });
            TotalActionCount++;
            return this;
        }

        /// <summary>
        /// delay is in seconds, so 0.25 waits 250 ms. The wait counts as one step in
        /// TotalActionCount.
        /// </summary>
        public ActionQueue Wait(double delay)
        {
            return Wait(delay, CancellationToken.None);
        }

        /// <summary>
        /// Goes through the EnqueueAsync(Func&lt;Action, Task&gt;) overload, because the lambda
        /// takes the continuation as its parameter.
        /// </summary>
        public ActionQueue Wait(double delay, CancellationToken cancel)
        {
            EnqueueAsync(async next =>
            {
                // Animated is read when the wait runs, so under Run(false) every wait continues
                // immediately.
                if (Animated) {
                    // Cancelling the token only shortens the wait. The exception is swallowed and
                    // the queue still continues.
                    try {
                        await Task.Delay(TimeSpan.FromSeconds(delay), cancel).ConfigureAwait(false);
                    } catch (TaskCanceledException) { }
                    UIThreadHandler.ForceRefresh();
                }
                // May be called from whatever thread the delay resumed on. The EnqueueAsync
                // wrapper posts the real continuation back to the UI thread at Render priority.
                next();
            }, false, false);
            return this;
        }

        /// <summary>
        /// Hands both the task factory and next to UIThreadHandler.PostAsync, so calling next is up
        /// to PostAsync. The two flags pass through unchanged.
        /// </summary>
        public ActionQueue EnqueueAsync(Func<Task> action, bool blockUserInteraction = true, bool runTaskOnMainThread = false)
        {
            if (IsRunning) return this;
            Actions.Enqueue(next =>
            {
                UIThreadHandler.PostAsync(action, next, blockUserInteraction: blockUserInteraction, runTaskOnMainThread: runTaskOnMainThread);
            });
            TotalActionCount++;
            return this;
        }

        /// <summary>
        /// The action gets a callback that posts next to the UI thread at Render priority, so the
        /// queue resumes on the dispatcher even when the callback is invoked from a pool thread.
        /// </summary>
        public ActionQueue EnqueueAsync(Func<Action, Task> action, bool blockUserInteraction = true, bool runTaskOnMainThread = false)
        {
            if (IsRunning) return this;
            Actions.Enqueue(next =>
            {
                UIThreadHandler.PostAsync(() => action.Execute(() => {
                    UIThreadHandler.Post(next, System.Windows.Threading.DispatcherPriority.Render);
                }), blockUserInteraction: blockUserInteraction, runTaskOnMainThread: runTaskOnMainThread);
            });
            TotalActionCount++;
            return this;
        }

        /// <summary>
        /// Ignored while running, which is why ExecuteNext sets IsRunning false before calling it.
        /// Resetting TotalActionCount makes progress in the next run count only the new steps.
        /// </summary>
        public ActionQueue Clear()
        {
            if (IsRunning) return this;
            TotalActionCount = 0;
            WillCancel = null;
            Actions?.Clear();
            return this;
        }

        public void Dispose()
        {
            // A paused queue has IsRunning false and can be disposed, even if its last step is
            // still in flight.
            if (IsRunning) throw new InvalidOperationException("Cannot dispose an ActionQueue when it is running.");
            AfterExecute = null;
            BeforeExecute = null;
            ProgressReport = null;
            Clear();
            // After this Actions is null, which is why Clear guards it with a null-conditional.
            Actions = null;
        }
    }

}
