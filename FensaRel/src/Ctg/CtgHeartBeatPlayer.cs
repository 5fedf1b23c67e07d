using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows;

namespace FensaRel.Ctg
{
    /// <summary>
    /// Repeats the sound of a heartbeat.
    /// </summary>
    public class CtgHeartBeatPlayer : IDisposable
    {
        /// <summary>
        /// Guards only the run flag; volume, heart rates and timestamps are read by the play thread
        /// without this lock.
        /// </summary>
        private readonly object stopLock = new object();
        private int newVolume;

        /// <summary>
        /// Thread for playing heartbeat sounds.
        /// </summary>
        private Thread play;

        /// <summary>
        /// Should the play thread continue running.
        /// </summary>
        private bool playThread;
        /// <summary>
        /// The play loop polls this every beat, so clearing it stops the thread within one beat
        /// interval, up to 100 ms while paused.
        /// </summary>
        private bool PlayThread {
            get { lock (stopLock) { return playThread; } }
            set { lock (stopLock) { playThread = value; } }
        }

        /// <summary>
        /// Stop playing.
        /// </summary>
        public void Dispose()
        {
            // Only signals the play thread to finish; it does not abort it or release the loaded
            // sound players.
            PlayThread = false;
        }

        /// <summary>
        /// Dispose of the play thread if it is not allready disposed
        /// </summary>
        /// <param name="disposing">is it currently being disposed (bypass clean up of allready cleaned objects)</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Reached only from Dispose(bool) with disposing true, which nothing in this
                    // class calls.
                    play.Abort();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Dispose of unmanaged resources
        /// </summary>
        ~CtgHeartBeatPlayer()
        {
            this.Dispose(false);
        }
        
        /// <summary>
        /// The current heart rate.
        /// </summary>
        private int currentHR = 140;

        /// <summary>
        /// The current target heart rate.
        /// </summary>
        private int currentTargetHR = 140;

        /// <summary>
        /// The heartbeat volume.
        /// </summary>
        private int volume = 5;

        /// <summary>
        /// Disposing of unmanaged objects flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Filled nowhere in this class; each sound resource is handed straight to a SoundPlayer
        /// instead.
        /// </summary>
        private List<Stream> volumeSounds = new List<Stream>();

        private List<SoundPlayer> players = new List<SoundPlayer>();
        
        /// <summary>
        /// Storing the last timestamp used to play a sound.
        /// </summary>
        private int lastTimestamp;

        /// <summary>
        /// Storing the timestamp at last played sound.
        /// </summary>
        private int timestampAtHeartBeat;

        /// <summary>
        /// Start a new CtgHeartBeatPlayer instance.
        /// </summary>
        public CtgHeartBeatPlayer()
        {
            AddPlayer(Properties.Resources.CtgUltraSound1);
            AddPlayer(Properties.Resources.CtgUltraSound2);
            AddPlayer(Properties.Resources.CtgUltraSound3);
            AddPlayer(Properties.Resources.CtgUltraSound4);
            AddPlayer(Properties.Resources.CtgUltraSound5);
            AddPlayer(Properties.Resources.CtgUltraSound6);
            AddPlayer(Properties.Resources.CtgUltraSound7);
            AddPlayer(Properties.Resources.CtgUltraSound8);
            AddPlayer(Properties.Resources.CtgUltraSound9);

            // Stored as a pending value; the play thread clamps it and applies it on its next
            // pass.
            Volume = 5; // default volume
            play = new Thread(new ThreadStart(PlaySounds)); // sets the method that should be run
            play.IsBackground = true;
            play.Name = "FetalHeartSoundThread";
            // Starts silent: the thread runs and keeps time but plays nothing until Play is set to
            // true.
            Play = false;
            PlayThread = true;
            play.Start();
        }

        /// <summary>
        /// Same effect as Dispose; the check on IsAlive only skips setting the flag once the thread
        /// has ended.
        /// </summary>
        public void StopPlayer()
        {
            if (play.IsAlive)
            {
                PlayThread = false;
            }
        }

        /// <summary>
        /// Add a player to the list of new players when switching heart rate
        /// </summary>
        /// <param name="sound">Sound to be loaded into the player.</param>
        private void AddPlayer(Stream sound)
        {
            SoundPlayer newPlayer = new SoundPlayer(sound);
            // Loads the sound now so the first beat is not delayed by reading the stream.
            newPlayer.Load();
            players.Add(newPlayer);
        }

        /// <summary>
        /// Plays the heart beat sounds. Got to be a separate thread.
        /// </summary>
        private void PlaySounds()
        {
            try 
            {
                while (PlayThread) 
                {

                    // Milliseconds since an arbitrary origin; used only for the difference with
                    // endTime, so the origin does not matter.
                    long startTime = DateTime.Now.Ticks / 10000;

                    //Switching volume
                    if (newVolume != volume) 
                    {
                        // Clamps to the range 0 to players.Count - 1 (0 to 8 with nine sounds),
                        // which keeps players[volume - 1] in range below.
                        if (newVolume < 0) 
                        {
                            volume = 0;
                        } 
                        else if (newVolume >= players.Count) 
                        {
                            volume = players.Count - 1;
                        } 
                        else 
                        {
                            volume = newVolume;
                        }

                    }                    

                    //Taking a break
                    if (currentTargetHR == 0) // Nothing to wait for
                    {
                        // A target rate of 0 pauses playback but keeps the thread alive; the
                        // volume change above has already been applied.
                        Thread.Sleep(100);
                        continue;
                    }

                    //Play
                    if (volume > 0 && Play && timestampAtHeartBeat != lastTimestamp) 
                    {
                        //There has not been a blank heartbeat - play!
                        players[volume - 1].Play();
                    }
                    // A beat plays only if Tick has delivered a new timestamp since the last pass,
                    // so a stalled timestamp produces silence and no repeated beats.
                    timestampAtHeartBeat = lastTimestamp;

                    long endTime = DateTime.Now.Ticks / 10000;

                    // Beat interval in ms, e.g. 140 bpm gives 60000 / 140 = 428 ms. A currentHR of
                    // 0 waits 100 ms and checks again.
                    int hr = currentHR;
                    if (hr == 0)
                    {
                        Thread.Sleep(100);
                        continue;
                    }
                    int miliSecsBeforeNextHb = 60000 / hr;
                    // Subtracts the time spent playing so beats stay on the rate's interval; the
                    // result is floored at 0 below.
                    long wait = miliSecsBeforeNextHb - (endTime - startTime);
                    if (wait < 0) wait = 0;

                    if (wait > 0) 
                    {
                        Thread.Sleep(new TimeSpan(0, 0, 0, 0, (int) wait));
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //Just leave silently
            }
            catch (Exception e)
            {
                // Any other error ends the thread for good; the player stays silent until a new
                // instance is created.
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// The heartbeat volume.
        /// </summary>
        public int Volume 
        { 
            get { return volume; } 
            set { newVolume = value; }
        }
        
        /// <summary>
        /// Play a sound only if true.
        /// </summary>
        public bool Play { get; set; }

        /// <summary>
        /// Set the heart rate
        /// </summary>
        public int HeartRate
        {
            set
            {
                // Read by the play thread on its next beat; the new rate takes effect after the
                // current wait ends.
                if (this.currentHR != value)
                {
                    currentHR = value;
                }
            }
        }

        /// <summary>
        /// Set the target heart rate.
        /// </summary>
        public int TargetHeartRate
        {
            set
            {
                if (currentTargetHR != value)
                {
                    currentTargetHR = value;
                }
            }
        }

        /// <summary>
        /// Iterate the timestamp
        /// </summary>
        /// <param name="timestamp">current timestamp from the CTG</param>
        public void Tick(int timestamp) 
        { 
            // Only the change matters: any value other than the one seen at the last beat allows
            // one beat to play.
            lastTimestamp = timestamp;
        }
    }
}
