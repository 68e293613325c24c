/*
 * Decides whether the process runs inside a container. A non-blank system property, or failing
 * that an environment variable, overrides detection on every call. Otherwise one probe runs and
 * its result is cached in a static field shared by all callers. The probe checks a file path, two
 * environment variables and the lines of two files.
 */
using RallaLix.Java.Io;
using RallaLix.Java.Lang;

namespace RallaLix.Engine.Util {
    public sealed class ContainerDetector {
        /// <summary>
        /// Null until the first probe, then holds its result; the override is never stored here.
        /// </summary>
        private static bool? cachedResult;

        private ContainerDetector() {
        }

        public static bool InContainer() {
            string setting = JSystem.GetProperty(baa.bgq.Hw());
            if (setting == null) {
                setting = JSystem.Getenv(baa.bgq.HX());
            }
            // A blank override is ignored; any other value gives true only if, once trimmed, it
            // equals the CF string ignoring case, so every other value forces false.
            if (setting != null && JString.Length(JString.Trim(setting)) > 0) {
                return JString.EqualsIgnoreCase(baa.bgq.CF(), JString.Trim(setting));
            }
            bool? cached = ContainerDetector.cachedResult;
            if (cached == null) {
                lock (typeof(ContainerDetector)) {
                    cached = ContainerDetector.cachedResult;
                    // Read again under the lock so threads racing on the first call run
                    // DetectContainer only once.
                    if (cached == null) {
                        cached = JBoolean.ValueOf(ContainerDetector.DetectContainer());
                        ContainerDetector.cachedResult = cached;
                    }
                }
            }
            return JNumber.BooleanValue(cached);
        }

        private static bool DetectContainer() {
            if (new File(baa.bgq.Hx()).Exists()) {
                return true;
            }
            // Any non-empty value counts, whatever it holds.
            string variable = JSystem.Getenv(baa.bgq.HY());
            if (variable != null && JString.Length(variable) > 0) {
                return true;
            }
            if (JString.EqualsIgnoreCase(baa.bgq.CF(), JSystem.Getenv(baa.bgq.Hy()))) {
                return true;
            }
            if (ContainerDetector.FileHasContainerMarker(baa.bgq.HZ()) || ContainerDetector.FileHasContainerMarker(baa.bgq.Hz())) {
                return true;
            }
            return false;
        }

        private static bool FileHasContainerMarker(string path) {
            File regularFile = new File(path);
            if (!regularFile.CanRead()) {
                return false;
            }
            BufferedReader bufferedReader = null;
            try {
                bufferedReader = new BufferedReader((Reader)new FileReader(regularFile));
                string line;
                while ((line = bufferedReader.ReadLine()) != null) {
                    // One line containing any of the four markers is enough; an IOException while
                    // reading counts as no marker.
                    if (JString.Contains(line, baa.bgq.hA()) || JString.Contains(line, baa.bgq.ha()) || JString.Contains(line, baa.bgq.hB()) || JString.Contains(line, baa.bgq.hb())) {
                        return true;
                    }
                }
            } catch (System.IO.IOException) {
            } finally {
                if (bufferedReader != null) {
                    try {
                        ((Reader)bufferedReader).Close();
                    } catch (System.IO.IOException) {
                    }
                }
            }
            return false;
        }
    }
}
