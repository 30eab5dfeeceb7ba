/*
 * PeriodicTask awaits an action and then a delay, over and over, until it is stopped, and Span
 * holds a minimum and maximum pair.
 */
using System;
using System.Threading.Tasks;

internal class PeriodicTask
{
    private readonly Func<Task> _action;
    private volatile bool _stop;
    private int _delay;

    public PeriodicTask(Func<Task> action, int delay)
    {
        this._delay = delay;
        this._action = action;
    }

    public int IntervalMs
    {
        get => this._delay;
        set => this._delay = value;
    }

    public async void StartAsync()
    {
        // The flag is checked only between rounds, so after Stop the running action and its delay
        // still finish.
        while (!this._stop)
        {
            await this._action().ConfigureAwait(false);
            // The delay is read again each round, so a new IntervalMs applies from the next wait.
            await Task.Delay(this._delay).ConfigureAwait(false);
        }
    }

    public void Stop()
    {
        this._stop = true;
    }
}

internal class Span
{
    public Span(double minimum, double maximum)
    {
        this.Minimum = minimum;
        this.Maximum = maximum;
    }

    public double Minimum { get; private set; }

    public double Maximum { get; private set; }
}
