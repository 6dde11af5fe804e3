/*
 * Holds process-wide static state (login and version flags, a starting amount, seven 100-row by
 * 4-column tables keyed by a period in minutes, and two 48-entry recent-string buffers) and plays
 * sound files on separate threads. FxAdd1 starts a thread that runs work. For a holding type, work
 * coordinates with other threads and processes through the soundstop flag and the first line of
 * C:\FxPhone\Dll\sound.txt: "stop" marks a sound in progress, "go" frees it, and "return" cancels
 * a waiter. playStart does the actual playing through SoundPlayer. File reads and writes swallow
 * every exception, so a missing file reads as "go".
 */
using System;
using System.Text;
using System.Threading;
using System.Media;
using System.IO;

namespace FxSound1
{
    public class FxSound
    {
        public static double vercheck = 0;
        public static double start_money = 0;
        public static int bonglookat = 0;
        public static bool soundstop = false;
        public static bool soundreturn = false;
        public static bool login = false;
        public static bool memberlogin = false;

        /// <summary>
        /// Each table is indexed [row 0..99, column 0..3]; SetLSHiLo and GetLSHiLo pick one by its
        /// period in minutes.
        /// </summary>
        public static double[,] M1_LSHiLo = new double[100, 4];                                    //    1 분
        public static double[,] M5_LSHiLo = new double[100, 4];                                    //    5 분
        public static double[,] H1_LSHiLo = new double[100, 4];                                    //   1 시
        public static double[,] H4_LSHiLo = new double[100, 4];                                    //   4 시
        public static double[,] D1_LSHiLo = new double[100, 4];                                    //   1 일
        public static double[,] W1_LSHiLo = new double[100, 4];                                    //   1 주
        public static double[,] MN1_LSHiLo = new double[100, 4];                                    //  1 달

        /// <summary>
        /// Ring buffer of the last 48 strings accepted by Getphonedatacheck; the count is the next
        /// slot to overwrite, not the number of strings stored.
        /// </summary>
        public static string[] _휴대폰메시지저장 = new string[48];
        public static int _휴대폰메시지저장카운트 = 0;

        public static string[] _사운드저장 = new string[48];
        public static int _시운드저장카운트 = 0;

        /// <summary>
        /// Serialises the holding calls of work within this process only; other processes
        /// coordinate solely through sound.txt.
        /// </summary>
        public static object soundlock = new object();

        /// <summary>
        /// Returns at once; each call starts its own foreground thread, which keeps the process
        /// alive until the sounds finish.
        /// </summary>
        public static void FxAdd1(int type, int times , string s)
        {
            // A null s throws ArgumentNullException here, on the caller's thread, before any
            // thread starts.
            byte[] bytes = Encoding.Unicode.GetBytes(s);
            s = Encoding.Unicode.GetString(bytes);
            Thread t = new Thread(() => work(type, times , s));
            t.Start();
        }

        public static int Getbonglookat()
        {
            return bonglookat;
        }

        public static double Getstart_money()
        {
            return start_money;
        }
        
        public static void Setstart_money(double value)
        {
            start_money = value;
        }


        /// <summary>
        /// Returns false and stores nothing when str equals any stored entry; otherwise writes str
        /// into the next slot and returns true. Example: after 48 new strings the count wraps to 0,
        /// so the 49th overwrites the first, and that first string would then be accepted again.
        /// </summary>
        public static Boolean Getphonedatacheck(string str)
        {
            Boolean sw = false;
            int sc = 48;
            byte[] bytes = Encoding.Unicode.GetBytes(str);
            str = Encoding.Unicode.GetString(bytes);
            for (int i = 0; i < sc; i++)
            {
                if (_휴대폰메시지저장[i] == str)
                {
                    sw = true;
                    break;
                }
            }
            if (sw)
            {
                return false;
            }

            _휴대폰메시지저장[_휴대폰메시지저장카운트] = str;
            _휴대폰메시지저장카운트++;
            
            if (_휴대폰메시지저장카운트 >= sc)
            {
                _휴대폰메시지저장카운트 = 0;
            }

            return true;
        }

        /// <summary>
        /// Same duplicate check as Getphonedatacheck, over its own buffer and counter.
        /// </summary>
        public static Boolean Getsounddatacheck(string str)
        {
            Boolean sw = false;
            int sc = 48;
            byte[] bytes = Encoding.Unicode.GetBytes(str);
            str = Encoding.Unicode.GetString(bytes);
            for (int i = 0; i < sc; i++)
            {
                if (_사운드저장[i] == str)
                {
                    sw = true;
                    break;
                }
            }
            if (sw)
            {
                return false;
            }

            _사운드저장[_시운드저장카운트] = str;
            _시운드저장카운트++;

            if (_시운드저장카운트 >= sc)
            {
                _시운드저장카운트 = 0;
            }

            return true;
        }
        

        public static void Setbonglookat(int cnt)
        {
            bonglookat = cnt;
        }

        public static Boolean Getlogin()
        {
            return login;
        }

        public static void Setlogin(Boolean value)
        {            
            login = value;
        }

        public static Boolean Getmemberlogin()
        {
            return memberlogin;
        }

        public static void Setlmemberogin(Boolean value)
        {
            memberlogin = value;
        }

        public static double Getvercheck()
        {
            return vercheck;
        }

        public static void Setvercheck(double value)
        {
            vercheck = value;
        }

        /// <summary>
        /// per picks the table (1, 5, 60, 240, 1440, 10080 or 43200), and any other per writes
        /// nothing. A negative value leaves its column unchanged, so callers can update only some
        /// columns. Example: SetLSHiLo(3, 60, 1.5, -1, -1, 2.0) sets only H1_LSHiLo[3,0] and [3,3].
        /// A cnt outside 0..99 throws IndexOutOfRangeException.
        /// </summary>
        public static void SetLSHiLo(int cnt, int per, double value1, double value2, double value3, double value4)
        {
            if (per == 1)
            {
                if (value1 >= 0) M1_LSHiLo[cnt, 0] = value1;
                if (value2 >= 0) M1_LSHiLo[cnt, 1] = value2;
                if (value3 >= 0) M1_LSHiLo[cnt, 2] = value3;
                if (value4 >= 0) M1_LSHiLo[cnt, 3] = value4;
                
            }
            if (per == 5)
            {
                if (value1 >= 0) M5_LSHiLo[cnt, 0] = value1;
                if (value2 >= 0) M5_LSHiLo[cnt, 1] = value2;
                if (value3 >= 0) M5_LSHiLo[cnt, 2] = value3;
                if (value4 >= 0) M5_LSHiLo[cnt, 3] = value4;
            }
            if (per == 60)
            {
                if (value1 >= 0) H1_LSHiLo[cnt, 0] = value1;
                if (value2 >= 0) H1_LSHiLo[cnt, 1] = value2;
                if (value3 >= 0) H1_LSHiLo[cnt, 2] = value3;
                if (value4 >= 0) H1_LSHiLo[cnt, 3] = value4;
            }
            if (per == 240)
            {
                if (value1 >= 0) H4_LSHiLo[cnt, 0] = value1;
                if (value2 >= 0) H4_LSHiLo[cnt, 1] = value2;
                if (value3 >= 0) H4_LSHiLo[cnt, 2] = value3;
                if (value4 >= 0) H4_LSHiLo[cnt, 3] = value4;
            }
            if (per == 1440)
            {
                if (value1 >= 0) D1_LSHiLo[cnt, 0] = value1;
                if (value2 >= 0) D1_LSHiLo[cnt, 1] = value2;
                if (value3 >= 0) D1_LSHiLo[cnt, 2] = value3;
                if (value4 >= 0) D1_LSHiLo[cnt, 3] = value4;
            }
            if (per == 10080)
            {
                if (value1 >= 0) W1_LSHiLo[cnt, 0] = value1;
                if (value2 >= 0) W1_LSHiLo[cnt, 1] = value2;
                if (value3 >= 0) W1_LSHiLo[cnt, 2] = value3;
                if (value4 >= 0) W1_LSHiLo[cnt, 3] = value4;
            }
            if (per == 43200)
            {
                if (value1 >= 0) MN1_LSHiLo[cnt, 0] = value1;
                if (value2 >= 0) MN1_LSHiLo[cnt, 1] = value2;
                if (value3 >= 0) MN1_LSHiLo[cnt, 2] = value3;
                if (value4 >= 0) MN1_LSHiLo[cnt, 3] = value4;
            }
        }

        /// <summary>
        /// Returns 0 for an unknown per; cnt must be 0..99 and y 0..3, else
        /// IndexOutOfRangeException.
        /// </summary>
        public static double GetLSHiLo(int cnt, int per, int y)
        {
            if (per == 1) return M1_LSHiLo[cnt, y];
            else if (per == 5) return M5_LSHiLo[cnt, y];
            else if (per == 60) return H1_LSHiLo[cnt, y];
            else if (per == 240) return H4_LSHiLo[cnt, y];
            else if (per == 1440) return D1_LSHiLo[cnt, y];
            else if (per == 10080) return W1_LSHiLo[cnt, y];
            else if (per == 43200) return MN1_LSHiLo[cnt, y];
            
            return 0;
        }

        public static void Setsoundreturn(Boolean value)
        {        
            soundreturn = value;
        }

        /// <summary>
        /// tr is the StreamWriter append flag: true adds a line, false replaces the file. The write
        /// runs on a new thread, so it may not have happened when this returns.
        /// </summary>
        public static void FileWriter(string filename, string data, Boolean tr)
        {
            byte[] nameBytes = Encoding.Unicode.GetBytes(filename);
            filename = Encoding.Unicode.GetString(nameBytes);
            byte[] dataBytes = Encoding.Unicode.GetBytes(data);
            data = Encoding.Unicode.GetString(dataBytes);
            Thread t = new Thread(() => FileWriter2(filename, data, tr));
            t.Start();
        }

        public static void FileWriter2(string filename, string data, Boolean tr) // 파일
        {
            try
            {
                // Any failure, such as a missing directory or a file in use, is swallowed and the
                // line is silently lost.
                StreamWriter outputFile = new StreamWriter(filename,tr); 
                

                outputFile.WriteLine(data);

                outputFile.Close();
                

            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Returns the first line of sound.txt, or "go" when the file is missing or unreadable. An
        /// empty file also gives "go": the read returns an empty array, and indexing [0] throws,
        /// which is caught below.
        /// </summary>
        public static string FileLead() // 파일
        {            
            string s = "go";
            try
            {                
                s = File.ReadAllLines(@"C:\FxPhone\Dll\sound.txt")[0];
            }
            catch (Exception)
            {
                
            }


            return s;
        }

        /// <summary>
        /// Plays each comma-separated sound path in s, <paramref name="times"/> times over. A type below 10 waits for the
        /// shared status file and holds it while playing; 10 or more skips that and plays as type -
        /// 10. Only a final type of 0 (blocking) or 1 (non-blocking) makes any sound.
        /// </summary>
        public static void work(int type, int times, string s)
        {
            String ss = FileLead();
            int sw_s = 0;
            int delta_s = 3000;
            bool hold = false;            

            // Example: type 11 clears hold and plays as type 1 without waiting or touching the
            // flag or the file; type 0 holds and plays blocking.
            if (type < 10)
            {
                hold = true; //반환값 있는것은 앞에 있는 플레이 중단하기 위함
            }
            else
            {
                type = type - 10;
            }

            // The lock is held for the whole wait, so other holding threads of this process queue
            // here and enter one at a time; returning from inside the block releases it.
            if (hold) lock (soundlock) //반환값이 있는 것 이전것 있으면 중단시물레이션 하기
            {
                // Polls in 3-second steps while the file or this process's flag shows that a sound
                // is playing.
                while (ss.Equals("stop") || soundstop)
                {
                    Thread.Sleep(delta_s);
                    ss = FileLead();
                    if(!soundstop && !ss.Equals("go")) sw_s += 1;

                    

                    // A cancel request: this call plays nothing and hands the file back as "go".
                    if (ss.Equals("return"))
                    {
                        Thread.Sleep(delta_s);
                        soundstop = false;
                        FileWriter2(@"C:\FxPhone\Dll\sound.txt", "go", false);
                        return;
                    }
                    if (!soundstop && !ss.Equals("go"))
                        sw_s += 1;
                    else sw_s = 0;

                    // sw_s grows only while the flag is clear and the file says something other
                    // than "go", that is, while the file is held by another process. Past 20, that
                    // holder is treated as gone: the file is set to "return" and then to "go", and
                    // this call returns without playing.
                    if (sw_s > 20) // 엑셀종료 등 먼즈 가정한다
                    {
                        FileWriter2(@"C:\FxPhone\Dll\sound.txt", "return", false);
                        Thread.Sleep(delta_s);
                        soundstop = false;
                        FileWriter2(@"C:\FxPhone\Dll\sound.txt", "go", false);
                        return;
                    }

                    // The first waiter to see soundreturn clears it and returns without playing.
                    if (soundreturn) //현재것이 
                    {
                        Thread.Sleep(delta_s);
                        soundreturn = false;                        
                        return;
                    }

                }



                // The flag and the file are both set, so this process and others see the alert as
                // taken. The lock keeps a second thread of this process from passing the check
                // before they are.
                soundstop = true; //소리스탑
                FileWriter2(@"C:\FxPhone\Dll\sound.txt", "stop", false);//소리스탑
                
            }


            // A times of 0 or less plays nothing, but a holding call still resets the file below.
            for (int m = 1; m <= times; m++)
            {
                int st = 0;
                // Example: "a.wav,b.wav" plays a.wav then b.wav. The last piece runs to the end of
                // s, so it keeps its final character unless that is a comma. An empty s plays
                // nothing.
                for (int i = 0; i < s.Length; i++)
                {
                    if ((s.Substring(i, 1).Equals(","))||(i==s.Length-1))
                    {
                        if (!s.Substring(i, 1).Equals(",")) playStart(type, s.Substring(st, i+1-st));
                        else playStart(type, s.Substring(st, i - st));
                        st = i + 1;
                    }
                }

                // A soundreturn set during playback stops further rounds after the current one;
                // the flag is not cleared here.
                if (hold && soundreturn) //반환값이 있는 것 이전것 있으면 중단시물레이션 하기
                {                    
                    break;
                }
            }

            // Releases the claim: after a one-second pause the flag is cleared and the file set to
            // "go", letting waiters here and in other processes proceed.
            if (hold) //반환값이 있는 것 이전것 있으면 중단시물레이션 하기
            {
                Thread.Sleep(1000);
                soundstop = false;                
                FileWriter2(@"C:\FxPhone\Dll\sound.txt", "go", false);
            }
            
        }

        /// <summary>
        /// Plays one file: type 0 blocks until the sound ends, type 1 returns while it plays, and
        /// any other type does nothing. Errors from a bad path or file are swallowed.
        /// </summary>
        public static void playStart(int type, string sd)
        {
            SoundPlayer player = new SoundPlayer(); // player 객체 생성

            try
            {
                // 플레이 시킬 파일의 경로를 입력
                player.SoundLocation = sd;

                if (type == 0)
                {
                    player.PlaySync(); // 동기 , 실제 플레이 되는 시간에 대한 쓰레드를 새로 생성하지 않음, play가 종료되어야 소스가 종료
                }
                else if (type == 1)
                {
                    player.Load(); // A bad path throws here, inside the try, not on the player's own thread
                    player.Play(); // 비동기 , Play하는 시간에 대한 쓰레드를 새로 생성하며 메인 쓰레드는 종료
                }

            }
            catch (Exception)
            {
                              
            }
        }



    }
}
