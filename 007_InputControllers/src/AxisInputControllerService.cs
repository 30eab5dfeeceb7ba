/*
 * Exposes Axis joysticks, jog dials and keypads as input controllers, loading the native and COM
 * libraries once in the static constructor and enumerating devices lazily. FindDevicesAsync runs
 * CreateControllers on a background task, and CreateControllers pairs devices by index into
 * controllers. All state is static and shared by every instance: device arrays, their handlers,
 * and per-device lists of subscribed controllers. Raising AxesChanged on a controller adds it to
 * those lists and activates a device on its first subscriber. Raising ButtonsChanged removes it,
 * deactivates a device when its list empties, and drops a whole device kind once no id of that
 * kind remains, so the next search enumerates that kind again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Gardalor;
using Macroscop;
using Gardalor.InputControllers;
using System.Runtime.InteropServices;

[Guid("F0F2B142-FEF7-4862-951B-DAAA269C8EB9")]
public class AxisInputControllerService: IInputControllerService
{
    #region Startup

    /// <summary>
    /// The handlers and arrays stay null until the matching Ensure method runs, and are set back to
    /// null by the cleanup in the ButtonsChanged handler.
    /// </summary>
    private static AxisJoystickModuleLib.AxisJoystickHandlerClass joystickHandler;
    private static AxisJoystickModuleLib.AxisJogDialHandlerClass jogDialHandler;
    private static AxisJoystickModuleLib.AxisKeyPadHandlerClass keyPadHandler;

    private static AxisJoystickModuleLib.AxisJoystick[] joysticks;
    private static AxisJoystickModuleLib.AxisJogDial[] jogDials;
    private static AxisJoystickModuleLib.AxisKeyPad[] keyPads;

    /// <summary>
    /// Maps a joystick Id to the controllers that currently use it. An entry is created together
    /// with its first member and removed as soon as its list becomes empty, so a stored list is
    /// never empty.
    /// </summary>
    private static readonly Dictionary<int, List<AxisJoystickController>> joystickControllers = new Dictionary<int, List<AxisJoystickController>>();
    private static readonly Dictionary<int, List<AxisJoystickController>> jogDialControllers = new Dictionary<int, List<AxisJoystickController>>();
    private static readonly Dictionary<int, List<AxisJoystickController>> keyPadControllers = new Dictionary<int, List<AxisJoystickController>>();

    /// <summary>
    /// Stays true unless one of the loads in the static constructor fails. When it is false, every
    /// search returns an empty sequence without touching the device library.
    /// </summary>
    private static readonly bool dependenciesLoaded = true;

	static AxisInputControllerService()
    {
        // A 64-bit process loads the X64-suffixed builds of all three libraries, while other
        // processes load the unsuffixed names.
        var name = Environment.Is64BitProcess ? "X64" : String.Empty;

        var loader = new DependenceLoader(Assembly.GetExecutingAssembly());

        // The || short-circuits, so once one load fails the remaining libraries are not attempted.
        if (!loader.LoadCom($"AxisJoystickModule{name}.dll") ||
            !loader.Load($"iowkit{name}.dll") ||
            !loader.Load($"spinkit{name}.dll"))
        {
            dependenciesLoaded = false;
        }
    }

    private static void EnsureJoysticks()
    {
        // The array acts as the guard, so enumeration happens once until cleanup nulls it again.
        if (joysticks != null)
            return;

        joystickHandler = new AxisJoystickModuleLib.AxisJoystickHandlerClass();
        
        var joystickCount = joystickHandler.EnumerateJoysticks();
        joysticks = new AxisJoystickModuleLib.AxisJoystick[joystickCount];

        for (var i = 0; i < joystickCount; i++)
            joysticks[i] = joystickHandler.GetJoystick(i);
    }

    private static void EnsureKeyPads()
    {
        // This guard checks the handler rather than the array, but cleanup nulls both together, so
        // the result is the same.
        if (keyPadHandler != null)
            return;

        keyPadHandler = new AxisJoystickModuleLib.AxisKeyPadHandlerClass();

        var len = keyPadHandler.EnumerateKeyPads();
        keyPads = new AxisJoystickModuleLib.AxisKeyPad[len];

        for (var i = 0; i < len; i++)
            keyPads[i] = keyPadHandler.GetKeyPad(i);
    }

    private static void EnsureJogDials()
    {
        if (jogDials != null)
            return;

        jogDialHandler = new AxisJoystickModuleLib.AxisJogDialHandlerClass();

        var len = jogDialHandler.EnumerateJogDials();
        jogDials = new AxisJoystickModuleLib.AxisJogDial[len];

        for (var i = 0; i < len; i++)
            jogDials[i] = jogDialHandler.GetJogDial(i);
    }

    public async Task<IEnumerable<IInputController>> FindDevicesAsync(bool isRunningOnMainMonitor = true)
    {
        if (!dependenciesLoaded)
            return Enumerable.Empty<IInputController>();

        try
        {
            // LongRunning suggests a dedicated thread for the blocking enumeration. Any exception
            // from it resurfaces at the await, is logged below, and the caller gets an empty
            // sequence.
            return await Task.Factory.StartNew(() =>
            {
                return CreateControllers();

            }, TaskCreationOptions.LongRunning).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            LoggerHolder.Logger.LogException(e, "Error while searching for Axis Input Controllers.");
        }

        return Enumerable.Empty<IInputController>();
    }

    private static IEnumerable<IInputController> CreateControllers()
    {
        var result = new List<IInputController>();

        EnsureJoysticks();
        EnsureJogDials();
        EnsureKeyPads();

        // Devices are grouped by index, and the shorter arrays leave nulls. For example, with 2
        // joysticks, 1 jog dial and 3 keypads, len is 3: controller 0 gets all three kinds,
        // controller 1 gets joystick and keypad, and controller 2 gets only keypad 2.
        var len = Math.Max(Math.Max(joysticks.Length, jogDials.Length),
                keyPads.Length);

        for (var i = 0; i < len; i ++)
        {
            var joystick = i < joysticks.Length ? joysticks[i] : null;
            var jogDial = i < jogDials.Length ? jogDials[i] : null;
            var keyPad = i < keyPads.Length ? keyPads[i] : null;

            var controller = new AxisJoystickController(joystick, jogDial, keyPad);

            // Each time this event is raised, the sender is added to the list of every device it
            // wraps unless it is already there. A device is switched on only when its list grows to
            // one entry, so controllers sharing a device switch it on once.
            controller.AxesChanged += (s, e) =>
            {
                // Ids come from the device objects, so two controllers built in separate searches
                // share the same list when they wrap the same device id.
                if (joystick != null)
                {
                    List<AxisJoystickController> list;

                    if (!joystickControllers.TryGetValue(joystick.Id, out list))
                    {
                        list = new List<AxisJoystickController>();
                        joystickControllers.Add(joystick.Id, list);
                    }

                    if (!list.Contains((AxisJoystickController)s))
                    {
                        list.Add((AxisJoystickController)s);

                        if (list.Count == 1)
                            joystick.Activate();
                    }
                }

                if (jogDial != null)
                {
                    List<AxisJoystickController> list;

                    if (!jogDialControllers.TryGetValue(jogDial.Id, out list))
                    {
                        list = new List<AxisJoystickController>();
                        jogDialControllers.Add(jogDial.Id, list);
                    }

                    if (!list.Contains((AxisJoystickController)s))
                    {
                        list.Add((AxisJoystickController)s);

                        if (list.Count == 1)
                            jogDial.Activate();
                    }
                }

                if (keyPad != null)
                {
                    List<AxisJoystickController> list;

                    if (!keyPadControllers.TryGetValue(keyPad.Id, out list))
                    {
                        list = new List<AxisJoystickController>();
                        keyPadControllers.Add(keyPad.Id, list);
                    }

                    if (!list.Contains((AxisJoystickController) s))
                    {
                        list.Add((AxisJoystickController) s);

                        if (list.Count == 1)
                            keyPad.Activate();
                    }
                }
            };

            controller.ButtonsChanged += (s, e) =>
            {
                var needCleanUpHandlers = false;

                if (joystick != null)
                {
                    // If no list exists for this id, the sender was never added through the
                    // other event, so there is nothing to remove.
                    List<AxisJoystickController> list;

                    if (joystickControllers.TryGetValue(joystick.Id, out list))
                        list.Remove((AxisJoystickController)s);

                    // list is null when no entry existed. A device is deactivated and its entry
                    // dropped only when this removal leaves it with no controllers.
                    if (list != null && list.Count == 0)
                    {
                        joystick.DeActivate();
                        joystickControllers.Remove(joystick.Id);
                    }

                    // Runs even when this controller never subscribed. If no joystick id is
                    // tracked at all, the array and handler are released so a later search
                    // re-enumerates.
                    if (joystickControllers.Count == 0)
                    {
                        joysticks = null;
                        joystickHandler = null;

                        needCleanUpHandlers = true;
                    }
                }

                if (jogDial != null)
                {
                    List<AxisJoystickController> list;

                    if (jogDialControllers.TryGetValue(jogDial.Id, out list))
                        list.Remove((AxisJoystickController)s);

                    if (list != null && list.Count == 0)
                    {
                        jogDial.DeActivate();
                        jogDialControllers.Remove(jogDial.Id);
                    }

                    if (jogDialControllers.Count == 0)
                    {
                        jogDials = null;
                        jogDialHandler = null;
                        needCleanUpHandlers = true;
                    }
                }

                if (keyPad != null)
                {
                    List<AxisJoystickController> list;

                    if (keyPadControllers.TryGetValue(keyPad.Id, out list))
                        list.Remove((AxisJoystickController)s);

                    if (list != null && list.Count == 0)
                    {
                        keyPad.DeActivate();
                        keyPadControllers.Remove(keyPad.Id);
                    }

                    if (keyPadControllers.Count == 0)
                    {
                        keyPads = null;
                        keyPadHandler = null;
                        needCleanUpHandlers = true;
                    }
                }

                if (needCleanUpHandlers)
                {
                    // Forcing a full collection and waiting for finalizers makes the handler
                    // objects released above finalize now rather than at some later collection.
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    GC.WaitForPendingFinalizers();
                }
            };

            // The handlers above capture the device references of this index, not the static
            // arrays, so they keep acting on these objects even after the arrays are nulled.
            result.Add(controller);
        }

        return result;
    }
    #endregion

}
