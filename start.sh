#!/bin/sh
# Builds the solution and starts RecorderTest in its run folder, bin/, under Mono. Mono keeps the
# registry in files: the store made in bin/registry holds HKLM\SOFTWARE\devnz "GBPVR InstallDir",
# which the host's installer would write, naming bin/ so config-recorders.xml is kept there.
cd "$(dirname "$0")" && dotnet build RecorderTest.slnx --nologo -v q || exit 1
cd bin && mkdir -p registry/LocalMachine/software/devnz || exit 1
echo "<values><value name=\"GBPVR InstallDir\" type=\"string\">$PWD</value></values>" > registry/LocalMachine/software/devnz/values.xml
MONO_REGISTRY_PATH="$PWD/registry" exec mono RecorderTest.exe
