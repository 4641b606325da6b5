/*
 * Runs player commands on fixed physics steps and ties them to battle recording and replay. In
 * live play, AddCommand either runs a command at once or queues it for the next FixedUpdate, and
 * every command run while actively playing is also recorded if a recording exists. While a replay
 * is being watched, new commands are dropped, and the replay's stored commands run once their
 * frame number is reached. CommandData wraps a command with its frame and serialized payload;
 * CommandPlaySequence is a command that plays a sequence on a unit looked up by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CommandData {
    int _frame;
    Dictionary<string, object> _dic;
    bool _done;
    ICommand _command;

    public CommandData(ICommand p_command) {
        _command = p_command;
        _done = false;
    }

    public CommandData(Dictionary<string, object> p_dic) {
        // The stored form uses three keys: "c" holds the command type name, resolved in
        // Assembly-CSharp and created with its parameterless constructor; "f" holds the frame,
        // parsed from its text; "d" holds the payload, kept until Load.
        string lastStringName = p_dic["c"] as string;
        Type type = Type.GetType(lastStringName + ", Assembly-CSharp");
        _command = Activator.CreateInstance(type) as ICommand;

        var frameString = p_dic["f"].ToString();
        _frame = int.Parse(frameString);
        _dic = p_dic["d"] as Dictionary<string, object>;
        _done = false;
    }

    /// <summary>
    /// ExecuteCommand sets this, so a command runs at most once until Reset or Load clears it.
    /// </summary>
    public bool Done {
        get { return _done; }
    }

    public int Frame {
        get { return _frame; }
        set { _frame = value; }
    }

    public Dictionary<string, object> Dictionary {
        get {
            Dictionary<string, object> dic = null;
            if(_command != null) {
                dic = new Dictionary<string, object>();
                dic.Add("f", _frame);
                dic.Add("c", _command.GetType());
                dic.Add("d", _command.GetData());
            }
            return dic;
        }
    }

    public void Reset() {
        _done = false;
    }

    public void Load() {
        // The payload is applied only when both a command and a stored payload exist, which holds
        // for commands built from a dictionary.
        if(_command != null && _dic != null) {
            Reset();
            _command.LoadData(_dic);
        }
    }

    public void ExecuteCommand() {
        if(!_done) {
            _done = true;
            if(_command != null) {
                _command.Execute();
            }
        }
    }
}

public class CommandPlaySequence : ICommand {
    const string kSequenceId = "id";
    const string kContext = "ct";
    const string kUnitId = "uid";

    SequenceData _sequenceData;
    int _unitId;
    Dictionary<string, object> _context;

    public CommandPlaySequence() {}

    public CommandPlaySequence(SequenceData p_sequenceData, int p_unitId, Dictionary<string, object> p_context) {
        _sequenceData = p_sequenceData;
        _unitId = p_unitId;
        // The context is copied into a new dictionary, so later changes to the caller's dictionary
        // do not reach this command.
        _context = new Dictionary<string, object>(p_context);
    }

    public void LoadData(Dictionary<string, object> p_dic) {
        string sequenceId = p_dic[kSequenceId].ToString();
        _sequenceData = SequenceSystem.GetSequence(sequenceId);

        // An unknown sequence id leaves the context and unit id unset, and Execute then does
        // nothing.
        if(_sequenceData != null) {
            System.Collections.IDictionary dic = (p_dic[kContext] as System.Collections.IDictionary);
            _context = JSONContext.ParseDictionary(dic);
            _unitId = int.Parse(p_dic[kUnitId].ToString());
        }
    }

    public Dictionary<string, object> GetData() {
        // This reads _sequenceData.m_id, so a sequence must be set before it is called.
        Dictionary<string, object> dic = new Dictionary<string, object> {
            { kSequenceId, _sequenceData.m_id },
            { kContext, JSONContext.GetDictionary(_context) },
            { kUnitId, _unitId }
        };

        return dic;
    }

    public string GetType() {
        return "CommandPlaySequence";
    }

    public void Execute() {
        if(_sequenceData != null) {
            // The target is looked up by id among all units at execution time; if none matches,
            // nothing plays.
            Unit unit = Unit.m_allUnits.Find((u) => {
                return u.m_id == _unitId;
            });

            if(unit != null) {
                // A fresh copy of the context is passed each time, so the sequence cannot change
                // the stored one.
                SequenceSystem.PlaySequence(_sequenceData, unit, new Dictionary<string, object>(_context));
            }
        }
    }
}

public class CommandSystem : MonoBehaviour {
    int _currentFrame;
    List<CommandData> _commands = new List<CommandData>();
    List<CommandData> _commandsQueue = new List<CommandData>();

    static CommandSystem _instance = null;
    public static int CurrentFrame {
        // This needs an instance set by Awake.
        get { return _instance._currentFrame; }
    }

    void Awake() {
        // The first instance becomes the singleton and persists across scenes; any later one
        // removes only this component.
        if(object.ReferenceEquals(null, _instance)) {
            _instance = this;
            NotificationSystem.Subscribe(this);
            DontDestroyOnLoad(gameObject);
        }
        else {
            Destroy(this);
        }
    }

    void OnDestroy() {
        if(object.ReferenceEquals(this, _instance)) {
            _instance = null;
        }
    }

    public static void Reset() {
        if(!object.ReferenceEquals(null, _instance)) {
            _instance._currentFrame = 0;
        }
    }

    public void HandleEvent(BattleStartEvent p_event) {
        _currentFrame = 0;

        if(Session.State == UserState.PlayingActive) {
            // A new recording starts with each actively played battle, built from the opponent
            // army and the user's active army.
            Session.m_recordCurrent = new Replay(Session.OpponentArmyCurrent, Session.UserCurrent.ActiveArmy);
        }
    }

    public void FixedUpdate() {
        if (BattleSystem.Status == BattleStatus.InBattle) {
            /* Recording and Reading */
            if(Session.State == UserState.PlayingActive) {
                if(Session.m_recordCurrent != null) {
                    Session.m_recordCurrent.RecordFrame();
                }
            }
            else if(Session.State == UserState.WatchingReplay && DeploymentSystem.Init && Session.ReplayCurrent != null) {

                Session.ReplayCurrent.ReplayFrame();
                // When accelerated, two replay frames are read per fixed step, and the counter is
                // advanced between the two reads; with the increment below, it moves by two per
                // step.
                if(TimerSystem.Accelerated) {
                    _currentFrame++;
                    Session.ReplayCurrent.ReplayFrame();                    
                }
            }
            _currentFrame++;            
        }

        // Commands run on every fixed step, even outside battle, after the frame counter has been
        // advanced.
        ExecuteCommands();
    }

    public static void AddCommand(ICommand p_command, bool p_immediateExecute = false) {
        // While a replay is being watched, new commands are ignored, so only the recorded ones
        // act.
        if(Session.State != UserState.WatchingReplay) {
            if(p_immediateExecute) {
                if(Session.State == UserState.PlayingActive && Session.m_recordCurrent != null) {
                    Session.m_recordCurrent.Record(new CommandData(p_command));
                }
                p_command.Execute();
            }
            else {
                _instance._commandsQueue.Add(new CommandData(p_command));
            }
        }
    }

    void ExecuteCommands() {
        _commands.Clear();

        if(Session.State == UserState.WatchingReplay) {
            // Parsing command and loading jsons
            for(int i = 0; i < Session.ReplayCurrent.m_commands.Count; i++) {
                CommandData cd = Session.ReplayCurrent.m_commands[i];

                // Each step scans the whole replay list, and Done keeps a command from running
                // again. For example, a command stored for frame 120 runs on the first step where
                // the counter is 120 or more.
                if(cd.Frame <= _currentFrame && !cd.Done) {
                    cd.Load();
                    _instance._commands.Add(cd);
                }
            }
        }
        else {
            // The queue is moved and cleared together, so commands queued while these run wait for
            // the next step.
            _commands.AddRange(_commandsQueue);
            _commandsQueue.Clear();
        }

        for(int i = 0; i < _commands.Count; i++) {
            CommandData cd = _commands[i];
            if(Session.State == UserState.PlayingActive) {
                if( Session.m_recordCurrent != null) {
                    Session.m_recordCurrent.Record(cd);
                }
            }
            cd.ExecuteCommand();
        }
    }
}
