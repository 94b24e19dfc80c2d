#!/usr/bin/env bash
# Builds PrintApp to out/, starts mosquitto and the backend stand-in on localhost, then runs
# PrintApp.exe with a copy of mono placed in out/, so that UserAuth finds PrintAppAuth.exe beside
# it as on Windows. Arguments are passed on (kajiziqi: started at boot).
set -e
cd "$(dirname "$0")"
# The settings that PrintAppAuth.exe wrote into out/PrintApp.exe.config are kept over a rebuild.
[ -f out/PrintApp.exe.config ] && cp out/PrintApp.exe.config out/kept.config
dotnet build src/PrintApp -o out -v q -nologo
[ -f out/kept.config ] && mv out/kept.config out/PrintApp.exe.config
dotnet build stubs/Backend -o out/backend -v q -nologo
cp -L "$(command -v mono)" out/mono
(echo > /dev/tcp/localhost/1883) 2> /dev/null || mosquitto -d -p 1883
mono out/backend/Backend.exe http://localhost:5081/ &
trap 'kill $!' EXIT
out/mono out/PrintApp.exe "$@"
