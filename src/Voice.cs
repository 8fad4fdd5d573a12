/*
 * Loads WAV clips from a folder as trimmed 16-bit sample bytes and speaks queued messages by
 * joining clips and playing them through an equalizer and a compressor. The constructor fills the
 * clip table and starts a worker thread; the SendMessage overloads turn values into sound names
 * through Grammar's dictionaries and enqueue them. The worker polls the queue and passes each
 * message to Play, and it stops once Play meets "close". IsMessageQueueEmpty reads the queue and
 * the busy flag together to tell whether speech is still pending.
 */
using CSCore;
using CSCore.Codecs.MP3;
using CSCore.SoundOut;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Codriver
{
	public class Voice
	{
		private AppSettings _appSettings;
		public object Lock = new object();

		/// <summary>
		/// Stays true from dequeue until Play finishes, so a message being played still counts as
		/// pending.
		/// </summary>
		private bool _isBusy;
		
		//Playing List Queue
        readonly Queue<string[]> _msgQueue = new Queue<string[]>();

		//Default volume (middle values)
		float _vol = 1.0f;
		/// <summary>
		/// Maps a sound name, which is the file name before its first dot, to its trimmed sample
		/// bytes.
		/// </summary>
		readonly Dictionary<string, byte[]> _soundDictionary = new Dictionary<string, byte[]>();

		/// <summary>
		/// Loads no clips and starts no worker, so messages queued on this instance are never
		/// played.
		/// </summary>
		public Voice(AppSettings appSettings)
		{
		}

        public Voice(string folder, AppSettings appSettings)
        {
	        _appSettings = appSettings;
	        string[] wavFiles;

			wavFiles = Directory.GetFiles(folder);

			foreach(string wavFile in wavFiles)
			{
				BinaryReader reader;
	
				// The reads below expect the RIFF header, then the fmt chunk, then the data chunk,
				// in that order.
				reader = new BinaryReader(File.Open(wavFile, FileMode.Open));

				// RIFF chunk
				reader.ReadBytes(4);
				reader.ReadInt32();
				reader.ReadBytes(4);

				// fmt sub-chunk
				reader.ReadBytes(4);
				int subchunk1Size = reader.ReadInt32();
				reader.ReadInt16();
				reader.ReadInt16();
				reader.ReadInt32();
				reader.ReadInt32();
				short blockAlign = reader.ReadInt16();
				reader.ReadInt16();

				int extraBytes = subchunk1Size - 16;
				if (extraBytes > 0)
					reader.ReadBytes(extraBytes);

				// Data sub-chunk
				reader.ReadBytes(4);
				int subchunk2Size = reader.ReadInt32();

				// Indexed below by byte offset divided by two, which equals the frame count only
				// when blockAlign is 2, that is mono 16-bit data.
				var dataArray16 = new Int16[subchunk2Size / blockAlign];
				var dataArray8 = new Byte[subchunk2Size];

				int counter = 0;

				// Byte offsets of the first and last samples louder than 1000 in magnitude; if no
				// sample is that loud both stay 0 and the clip ends up empty.
				int startIndex = 0;
				int endIndex = 0;

				//Remove noise at the beginning and the end
				for (int i = 0; i < subchunk2Size; i += 2)
				{
					short value = reader.ReadInt16();
					dataArray16[i / 2] = value;
					// Math.Abs throws on Int16.MinValue, so the test uses MinValue+1; the stored
					// sample keeps its original value.
					if (value == Int16.MinValue)
					{
						value++;
					}
					if (Math.Abs(value) > 1000)
					{
						if (startIndex == 0)
							startIndex = i;

						endIndex = i;
					}
				}
				// Keeps bytes from startIndex up to, not including, the sample at endIndex; for
				// example, loud samples at offsets 100 and 900 give 800 bytes.
				Array.Resize(ref dataArray8, endIndex - startIndex);

				//Transfer to Byte array
				for (int i = startIndex; i < endIndex; i += 2)
				{
					var bytesConvert = BitConverter.GetBytes(dataArray16[i / 2]);
					dataArray8[counter++] = bytesConvert[0];
					dataArray8[counter++] = bytesConvert[1];
				}

				reader.Close();

				// The folder part and everything from the first dot are dropped, so "a.b.wav"
				// gives key "a"; two files with the same key make Add throw.
				string[] folders = wavFile.Split('\\', '/');
				string filename = folders[folders.Length - 1];
				string[] extensions = filename.Split('.');
				string key = extensions[0];
				_soundDictionary.Add(key, dataArray8);
			}

			// A new Thread is a foreground thread, so it keeps the process alive until a "close"
			// message ends its loop.
			Thread workerThread = new Thread(Worker);
			workerThread.Start();
		}

		public void SendMessage(string[] msg)
		{
            Monitor.Enter(_msgQueue);
            _msgQueue.Enqueue(msg);
            Monitor.Exit(_msgQueue);
		}

        /// <summary>
        /// "close" skips the lookup; for any other key, an exception from the lookup drops the
        /// message without queueing anything.
        /// </summary>
        public void SendMessage(string msg)
		{
			string msgValue;
            try
			{
				if (msg != "close")
				{
					msgValue = Grammar.CommentDictionary[msg];
				}
				else
				{
					msgValue = "close";
				}
			}
			catch (Exception)
			{
				return;
			}

            var msgConvert = new[] { msgValue };
            Monitor.Enter(_msgQueue);
            _msgQueue.Enqueue(msgConvert);
            Monitor.Exit(_msgQueue);
		}

        public void SendMessage(Distance distance)
		{
            string msgValue;
            try
            {
				msgValue = Grammar.DistanceDictionary[distance];
            }
            catch (Exception)
            {
                return;
            }

			var msgConvert = new[] { msgValue };
            Monitor.Enter(_msgQueue);
            _msgQueue.Enqueue(msgConvert);
            Monitor.Exit(_msgQueue);
		}

		public void SendMessage(Severity severity)
		{
            string msgValue;
            try
            {
                msgValue = Grammar.SeverityDictionary[severity];
            }
            catch (Exception)
            {
                return;
            }

            var msgConvert = new[] { msgValue };
            Monitor.Enter(_msgQueue);
            _msgQueue.Enqueue(msgConvert);
            Monitor.Exit(_msgQueue);
		}

		public void SendMessage(CornerLength cornerLength)
		{
            string msgValue;
            try
            {
                msgValue = Grammar.CornerLengthDictionary[cornerLength];
            }
            catch (Exception)
            {
                return;
            }

            var msgConvert = new[] { msgValue };
            Monitor.Enter(_msgQueue);
            _msgQueue.Enqueue(msgConvert);
            Monitor.Exit(_msgQueue);
		}

		public void SendMessage(CornerProfile cornerProfile)
		{
            string msgValue;
            try
            {
                msgValue = Grammar.CornerProfileDictionary[cornerProfile];
            }
            catch (Exception)
            {
                return;
            }
			
			var msgConvert = new[] { msgValue };
            Monitor.Enter(_msgQueue);
            _msgQueue.Enqueue(msgConvert);
            Monitor.Exit(_msgQueue);
		}

		/// <summary>
		/// Both conditions are checked under the queue's lock.
		/// </summary>
		public bool IsMessageQueueEmpty()
		{
			Monitor.Enter(_msgQueue);
			if (!_isBusy && _msgQueue.Count == 0)
			{
				Monitor.Exit(_msgQueue);
				return true;
			}
			else
			{
				Monitor.Exit(_msgQueue);
				return false;
			}
		}

		/// <summary>
		/// Polls every 10 ms, and releases the lock before playing so that senders are not held up
		/// while audio plays.
		/// </summary>
		void Worker()
		{
			while (true)
			{
				string[] msg = null;
                Monitor.Enter(_msgQueue);
                if (_msgQueue.Count > 0)
				{
                    msg = _msgQueue.Dequeue();
                    // Set under the queue's lock, so a poll never sees the message neither queued
                    // nor playing.
                    _isBusy = true;
				}
				else
				{
                    Monitor.Exit(_msgQueue);
					Thread.Sleep(10);
					continue;
				}
                Monitor.Exit(_msgQueue);

				if (!Play(msg))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Blocks its caller for the merged clip's play time; returns false only for a "close"
		/// entry.
		/// </summary>
		public bool Play(string[] sounds)
		{
			Monitor.Enter(Lock);
			_isBusy = true;
			Monitor.Exit(Lock);

			using (ISoundOut soundOut = GetSoundOut())
			{
				// Every clip is played as 22050 Hz 16-bit mono, whatever rate its own header gave.
				WaveFormat wFormat = new WaveFormat(22050, 16, 1, AudioEncoding.Pcm);
				
				byte[] dataMerge = new byte[0];

				foreach (string s in sounds)
				{
					if (s == null)
						continue;
					// Spaces and dots become underscores, so "a b.c" looks up the key "a_b_c".
					string soundName = s.Replace(' ', '_').Replace('.', '_');
					int indChange = dataMerge.Length;
					try
					{
						if (soundName == "close")
						{
							soundOut.Stop();
							soundOut.Dispose();
							
							Monitor.Enter(Lock);
							_isBusy = false;
							Monitor.Exit(Lock);
							return false;
						}
						// This lookup comes before the pause check, so a pause also needs a loaded
						// clip named "pause"; a missing name throws and the empty catch skips that
						// entry.
						byte[] dataCurrent = _soundDictionary[soundName];

						if (soundName == "pause")
						{
							// Silence of PauseDuration seconds at two bytes per sample and 22050
							// samples a second, so 0.5 s gives 22050 zero bytes.
							int newLength = Convert.ToInt32(Program.AppSettings.PauseDuration * 2 * 22050);
							Array.Resize(ref dataMerge, dataMerge.Length + newLength);
							for (int i = 0; i < newLength; i++)
							{
								dataMerge[i + indChange] = 0;
							}
						}
						else
						{
							Array.Resize(ref dataMerge, dataMerge.Length + dataCurrent.Length);
							Array.Copy(dataCurrent, 0, dataMerge, indChange, dataCurrent.Length);
						}
					}
					catch (Exception)
					{
					}
				}
				
				if (dataMerge.Length == 0)
				{
					Monitor.Enter(Lock);
					_isBusy = false;
					Monitor.Exit(Lock);
					return true;
				}

				CSCore.Streams.WriteableBufferingSource writeableBufferingSource = new CSCore.Streams.WriteableBufferingSource(wFormat, dataMerge.Length);

				const int eqCount = 10;
				var equalizerFilters = new CSCore.Streams.EqFilter[eqCount];
				// The last argument is the gain: the three lowest and three highest bands get
				// negative gain, and the four centred from 400 to 3200 stay at 0.
				equalizerFilters[0] = new CSCore.Streams.EqFilter(22050, 50, 50, -30);
				equalizerFilters[1] = new CSCore.Streams.EqFilter(22050, 100, 50, -30);
				equalizerFilters[2] = new CSCore.Streams.EqFilter(22050, 200, 100, -20);
				equalizerFilters[3] = new CSCore.Streams.EqFilter(22050, 400, 200, 0);
				equalizerFilters[4] = new CSCore.Streams.EqFilter(22050, 800, 400, 0);
				equalizerFilters[5] = new CSCore.Streams.EqFilter(22050, 1600, 800, 0);
				equalizerFilters[6] = new CSCore.Streams.EqFilter(22050, 3200, 1600, 0);
				equalizerFilters[7] = new CSCore.Streams.EqFilter(22050, 6400, 3200, -20);
				equalizerFilters[8] = new CSCore.Streams.EqFilter(22050, 10000, 50, -30);
				equalizerFilters[9] = new CSCore.Streams.EqFilter(22050, 10050, 50, -30);

				var filters = new[]
				{
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[0]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[1]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[2]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[3]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[4]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[5]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[6]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[7]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[8]),
					new CSCore.Streams.EqFilterEntry(1, equalizerFilters[9]),
				};

				writeableBufferingSource.Write(dataMerge, 0, dataMerge.Length);
				CSCore.Streams.Equalizer equalizer;

				// The 10-band equalizer is then given the ten filter entries below.
				writeableBufferingSource.AppendSource(CSCore.Streams.Equalizer.Create10BandEqualizer, out equalizer);

				equalizer.SampleFilters = filters;
				var dmoFilter = new CSCore.Streams.Effects.DmoCompressorEffect(equalizer.ToWaveSource());
				dmoFilter.Gain = 24;
				dmoFilter.Ratio = 6;
				
				soundOut.Initialize(dmoFilter);
				// AudioVolume is read as tenths and clamped to 0..1, so 7 gives 0.7 and 15 gives
				// 1.
				_vol = Convert.ToSingle(_appSettings.AudioVolume) / 10f;
				if (_vol < 0f)
				{
					_vol = 0f;
				}
				if (_vol > 1.0f)
				{
					_vol = 1f;
				}
				soundOut.Volume = _vol;

				soundOut.Play();

				// The wait is bytes × 1000 / 44100 bytes per second, so 44100 bytes wait 1000 ms
				// before Stop.
				var waitTime = (int)(Convert.ToDouble(dataMerge.Length * 1000) / Convert.ToDouble(wFormat.BytesPerSecond));
				Thread.Sleep(waitTime);

				soundOut.Stop();

				Monitor.Enter(Lock);
				_isBusy = false;
				Monitor.Exit(Lock);

				return true;
			}
		}

		private static ISoundOut GetSoundOut()
		{
			if (WasapiOut.IsSupportedOnCurrentPlatform)
				return new WasapiOut();
			return new DirectSoundOut();
		}
	}
}
