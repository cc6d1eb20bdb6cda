/*
 * Shows a loading indicator made of a spinning icon, three random two-digit numbers and a bindable
 * message. One dispatcher timer rotates SpinnerIcon, and the other refreshes Number1–Number3 each
 * second and pulses Number1. Both timers start in the constructor, restart when the view gets a
 * handler and stop when it loses it.
 */
using System.ComponentModel;

namespace LoteriasApp.Controls;

public partial class LoadingView : ContentView, INotifyPropertyChanged
{
    private IDispatcherTimer _spinnerTimer;
    private IDispatcherTimer _numbersTimer;
    private double _spinnerRotation = 0;
    private string _message;
    
    public string Message
    {
        get => _message;
        set
        {
            // Only a real change raises PropertyChanged, so setting the same text does not refresh
            // bindings.
            if (_message != value)
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
    }
    
    private Random _random = new Random();

    public LoadingView(string message = "Cargando...")
    {
        InitializeComponent();
        Message = message;
        BindingContext = this;
        
        // Timer para rotar el icono
        _spinnerTimer = Microsoft.Maui.Controls.Application.Current.Dispatcher.CreateTimer();
        // Turning 10 degrees every 50 ms makes one full turn in 36 ticks, which takes 1.8 seconds.
        _spinnerTimer.Interval = TimeSpan.FromMilliseconds(50);
        _spinnerTimer.Tick += (s, e) =>
        {
            _spinnerRotation += 10;
            // 360 degrees looks the same as 0, so the angle wraps instead of growing without
            // limit.
            if (_spinnerRotation >= 360) _spinnerRotation = 0;
            SpinnerIcon.Rotation = _spinnerRotation;
        };
        
        // Timer para cambiar los números
        _numbersTimer = Microsoft.Maui.Controls.Application.Current.Dispatcher.CreateTimer();
        _numbersTimer.Interval = TimeSpan.FromMilliseconds(1000);
        _numbersTimer.Tick += (s, e) =>
        {
            // The "00" format pads single digits, so 7 shows as "07".
            Number1.Text = _random.Next(0, 100).ToString("00");
            Number2.Text = _random.Next(0, 100).ToString("00");
            Number3.Text = _random.Next(0, 100).ToString("00");
            
            // Animación de escala para los números
            var animation = new Microsoft.Maui.Controls.Animation();
            // Only Number1 pulses: its scale goes from 1 to 1.2 in the first half of the 500 ms
            // run, then back to 1.
            animation.Add(0, 0.5, new Microsoft.Maui.Controls.Animation(v => Number1.Scale = v, 1, 1.2));
            animation.Add(0.5, 1, new Microsoft.Maui.Controls.Animation(v => Number1.Scale = v, 1.2, 1));
            animation.Commit(this, "NumberAnimation", 16, 500);
        };
        
        // Iniciar animaciones
        StartAnimation();
    }
    
    public void StartAnimation()
    {
        _spinnerTimer.Start();
        _numbersTimer.Start();
    }
    
    public void StopAnimation()
    {
        _spinnerTimer.Stop();
        _numbersTimer.Stop();
    }
    
    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        // Handler is null once the view is detached, so the timers stop ticking then.
        if (Handler != null)
            StartAnimation();
        else
            StopAnimation();
    }
}
