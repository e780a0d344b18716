# Environment for running QuaraNix under Mono on the stand-ins (source it: . stubs/ortam.sh).
# The site stand-in must be listening on $QUARANIX_PORT (default 8765).
kok=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
export QUARANIX_SITE=http://127.0.0.1:${QUARANIX_PORT:-8765}
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$kok/stubs/win32/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# tarayici/: the site's sign-in links (see Site.cs TarayiciHazirla); xdg-open; wscript.exe; node.exe is found
# by Kurulum.NodeYolu, which splits PATH on ';'.
export PATH="$kok/stubs/site/tarayici:$kok/stubs:$PATH:;$kok/stubs/node"
